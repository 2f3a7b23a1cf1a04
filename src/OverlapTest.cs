using UnityEngine;

public class OverlapTest : MonoBehaviour {
	public Collider2D Col1;
	public Collider2D Col2;
	public Vector2 P1 = Vector2.zero;
	public Vector2 P2 = Vector2.zero;
	// Use this for initialization

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Draws the closest points between two colliders each frame for inspection.
		var first = Physics2D.Distance (Col1, Col2);
		P1 = first.pointA;
		P2 = first.pointB;
	}

	void OnDrawGizmos() {
		Gizmos.DrawLine (P1, P2);
	}
}
