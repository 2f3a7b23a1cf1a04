/*
 * Mirrors Spine path constraints into editable placeholders. Start appends one placeholder per
 * constraint, named by its index and copying its TranslateMix. Each Update then pairs placeholder
 * i with constraint i. When Setting is on, the placeholder's rotation mix, translate mix and
 * position are written to the constraint; otherwise they are read back from it. AimingPaths must
 * not be longer than the constraint list.
 */
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;

public class SpinePathUtility : MonoBehaviour {
	[System.Serializable] public class PathPlaceholder {
		public string Name;
		[Range(0f, 2f)]
		public float TranslateMix;
		[Range(0f, 1f)]
		public float Position;
		[Range( 0f, 2f )]
		public float RotationMix;
	}

	public List<PathPlaceholder> AimingPaths = new List<PathPlaceholder>();
	public SkeletonAnimation AnimationObject;

	public ExposedList<PathConstraint> paths;
	public bool Setting;

	void Start () {
		ExposedList<PathConstraint> ps = AnimationObject.Skeleton.PathConstraints;
		for( int i = 0; i < ps.Count; i++ ) {
			// Entries already in AimingPaths come before these, so pairing goes by list position,
			// not by Name.
			AimingPaths.Add( new PathPlaceholder(){ Name = i.ToString (), TranslateMix = ps.Items [i].TranslateMix } );
		}
	}
	
	void Update () {
		paths = AnimationObject.Skeleton.PathConstraints;
		for( int i = 0; i < AimingPaths.Count; i++ ) {
			if (Setting) {
				paths.Items [i].RotateMix = AimingPaths [i].RotationMix;
				paths.Items [i].TranslateMix = AimingPaths [i].TranslateMix;
				paths.Items [i].Position = AimingPaths [i].Position;
			} else {
				AimingPaths [i].RotationMix = paths.Items [i].RotateMix;
				AimingPaths [i].TranslateMix = paths.Items [i].TranslateMix;
				AimingPaths [i].Position = paths.Items [i].Position;
			}
		}
	}
}
