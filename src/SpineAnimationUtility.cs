/*
 * Copies SpineSkletonAlpha into the Spine skeleton's alpha at start and on every pausable update.
 * The class also runs in edit mode, so slider changes show in the editor. Turning Live off stops
 * that per-update copy.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System;


[ExecuteInEditMode]
public class SpineAnimationUtility : MyBehaviour
{
    [Header("Properties")]
    [Range(0f, 1f)]
    public      float                   SpineSkletonAlpha = 0f;
    public      SkeletonAnimation       Animation;

    [Header("Main")]
    public      bool                    Live = true;

    public override void Start()
    {
        base.Start();

        // Replaces any Animation assigned in the inspector, and becomes null if the object has no
        // SkeletonAnimation.
        Animation   =   GetComponent<SkeletonAnimation>(); //set our animation
         

        if (Animation != null)
        {
            Animation.Skeleton.A = SpineSkletonAlpha;
        }

    }

    public override void PausableUpdate()
    {
        // Returning here also skips base.PausableUpdate, not only the alpha copy.
        if (!Live)
            return;

        base.PausableUpdate();

        if (Animation != null)
        {
            Animation.Skeleton.A = SpineSkletonAlpha;
        }
    }
    

}
