/*
 * Destroys this GameObject when the Spine animation state raises its Complete event.
 */
using UnityEngine;
using Spine.Unity;

public class SpineAnimationAutoremove : MyBehaviour
{
    public override void Awake()
    {
        base.Awake();

        SkeletonAnimation ThisAnimation = GetComponent<SkeletonAnimation>();
        ThisAnimation.state.Complete += delegate { Destroy(gameObject); };
    }
}
