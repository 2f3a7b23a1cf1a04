/*
 * Animates a floating notification that waits out delayAnimation, then for showDuration rises by a
 * speed curve and fades by an alpha curve before destroying itself. All timing uses
 * Timeline.deltaTime, and both curves are sampled at the time elapsed since the delay ended.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class Notification : MyBehaviour
{
    public TextMesh textmesh;
    public SpriteRenderer spriteRender;
    /// <summary>
    /// Counted down before any motion; an overshoot below zero is dropped, not added to
    /// elapsedTime.
    /// </summary>
    public float delayAnimation;
    public float showDuration = 5f;
    public AnimationCurve speedCurve;//move in y axis
    public AnimationCurve fadeCurve;//fade
    private float elapsedTime = 0f;

    [Tooltip("Parameter needed only if notification is a spine animation.")]
   
    public SkeletonAnimation spineSkeleton;
    [Tooltip("Parameter needed only if notification is a spine animation.")]
    public MeshRenderer spineRenderer;

    public override void PausableUpdate()
    {
        base.PausableUpdate();

        if(delayAnimation > 0)
        {
            delayAnimation -= Timeline.deltaTime;
            return;
        }    

        if(elapsedTime < showDuration)
        {
            elapsedTime += Timeline.deltaTime;
            float speed = speedCurve.Evaluate(elapsedTime);
            // The curve gives speed, not height, so it is scaled by the frame delta: speed 2 over
            // a 0.1 s frame lifts the object 0.2 units.
            transform.localPosition += new Vector3(0f, speed * Timeline.deltaTime);

            if(textmesh != null)
            {
                Color color = textmesh.color;
                // Only alpha comes from the curve; the renderer's RGB is kept.
                color.a = fadeCurve.Evaluate(elapsedTime);
                textmesh.color = color;
            }
            if(spriteRender != null)
            {
                Color color = spriteRender.color;
                color.a = fadeCurve.Evaluate(elapsedTime);
                spriteRender.color = color;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
