/*
 * Plays the named Spine animation once on track 0 when CutsceneTrigger is called, replacing what
 * that track was playing.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class SetAnimationOnCinematicTrigger : MonoBehaviour
{

    // Parameters


    public SkeletonAnimation Skeleton;
    public string AnimationName;

    public void CutsceneTrigger()
    {
        
        Skeleton.AnimationState.SetAnimation(0, AnimationName, false);
    }
}
