/*
 * Keeps an attached Spine SkeletonAnimation's playback speed matched to this object's Timeline
 * timeScale, copying the value only when it differs from the last one applied.
 */
using UnityEngine;
using Spine.Unity;

[DisallowMultipleComponent]
public class ChronosSpineEnabler : MyBehaviour {

    SkeletonAnimation ThisSkeletonAnimation;

    float CurrentTimescale = 1.0f;

    public override void Start ()
    {
        base.Start();

        if (null != Timeline)
        {
            CurrentTimescale = Timeline.time;
        }
        ThisSkeletonAnimation = this.GetComponent<SkeletonAnimation>();
    }
	
	public override void Update ()
    {
        base.Update();
        
        // If Start found no skeleton, it is looked up again here, so it can be added later;
        // Approximately skips re-applying on float noise.
        if(null != Timeline && !Mathf.Approximately(CurrentTimescale, Timeline.timeScale))
        {
            if(null == ThisSkeletonAnimation)
            {
                ThisSkeletonAnimation = this.GetComponent<SkeletonAnimation>();
            }
            if(null != ThisSkeletonAnimation)
            {
                // This is recorded only after the value is applied, so a missing skeleton is
                // retried on the next frame.
                CurrentTimescale = Timeline.timeScale;
                ThisSkeletonAnimation.timeScale = Timeline.timeScale;
            }
        }
	}

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
    }
}
