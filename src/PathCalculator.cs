using System;
using Spine;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Drives the first path constraint of a skeleton by a 0-to-1 percent position.
/// </summary>
public class PathCalculator : MonoBehaviour {
	public SkeletonAnimation source;
	private PathConstraint Path;
	[Range(0, 1)]
	public float Position;

	public void Start () {
		// Items[0] is read only when a path constraint exists, so a skeleton with no path constraints
		// reaches the message below.
		Path = (source != null && source.Skeleton.PathConstraints.Count > 0) ? source.Skeleton.PathConstraints.Items[0] : null;
		if (Path == null) {
			Debug.Log ("No Path Found");
			return;
		}
		Path.Data.PositionMode = PositionMode.Percent;
		Path.TranslateMix = 1;
	}
	
	void Update () {
		if (Path != null) {
			Path.Position = Position;
		} else if(source != null && source.Skeleton.PathConstraints.Count > 0) {
			Path = source.Skeleton.PathConstraints.Items [0];
			Path.Data.PositionMode = PositionMode.Percent;
			Path.TranslateMix = 1;
		}
	}
}
