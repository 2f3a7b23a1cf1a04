/*
 * Holds inspector settings for drawing colliders: a master switch, colors for normal, selected and
 * selected-child colliders, and toggles for each collider type.
 */
using UnityEngine;

public class ColliderDrawer : MyBehaviour {
	public bool DrawColliders = true;
	public Color ColliderColor = Color.red;
	public Color SelectionColor = Color.white;
	public Color SelectionChildColor = Color.yellow;

	public bool ShowBoxColliders = true;
	public bool ShowPolygonColliders = true;
	public bool ShowCircleColliders = true;
	public bool ShowEdgeColliders = true;

	public bool CheckForFerrColliderProblems;
	public bool ShowFerrColliders;
}
