/*
 * Destroys this GameObject once the animation named AnimationName completes on the skeleton. Play
 * starts that animation on track 0 without looping. If Start has not run yet, Play waits fixed
 * steps until Initialized, so the completion handler is always subscribed before the animation
 * plays.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System.Collections;

public class DestroyOnAnimationComplete : MyBehaviour {

    public SkeletonAnimation SpineAnim;
    public string AnimationName;

	[ReadOnly]
    public bool Initialized = false;

    public override void Start()
    {
        base.Start();
        SpineAnim.AnimationState.Complete += AnimationState_Complete;
        Initialized = true;
    }

    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        // Reacts to any completion of that animation name, including one not started through Play.
        if(trackEntry.Animation.Name == AnimationName)
        {
            Destroy(gameObject);
		}
    }

	public void Play()
    {
        if(Initialized)
            SpineAnim.AnimationState.SetAnimation(0, AnimationName, false);
        else
            StartCoroutine(WaitForInit());
    }

    public IEnumerator WaitForInit()
    {
        while (!Initialized)
            yield return new WaitForFixedUpdate();
        SpineAnim.AnimationState.SetAnimation(0, AnimationName, false);
    }
}
