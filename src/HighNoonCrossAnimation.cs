/*
 * Plays EntryAnimation once at Start. On the first completion of any track entry, it switches to
 * IdleAnimation on a loop, and the Created flag makes that switch happen only once, so later idle
 * completions are ignored.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class HighNoonCrossAnimation : MyBehaviour {
    public SkeletonAnimation    Animation;

    public string               EntryAnimation;
    public string               IdleAnimation;

    private bool                Created = false;

	public override void Start()
	{
        base.Start();
        Created = false;
        Animation.AnimationState.Complete += AnimationState_Complete;
		Animation.AnimationState.SetAnimation(0, EntryAnimation, false);
	}

	private void AnimationState_Complete(TrackEntry trackEntry)
	{
		if (!Created)
        {
            Created = true;
            Animation.AnimationState.SetAnimation(0, IdleAnimation, true);
        }
	}
}
