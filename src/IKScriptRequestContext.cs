/*
 * Event context whose SkeletonIKScript starts null; the constructor leaves it unset.
 */
using UnityEngine;

public class IKScriptRequestContext : EventContextBase
{
	public IKScriptRequestContext( MyBehaviour source ) : base(source) {
	}

	public SkeletonBonesIK SkeletonIKScript;
}
