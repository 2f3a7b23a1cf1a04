/*
 * Makes a platform collapse once an area event reaches it: after BreakdownDelay it plays the
 * breakdown animation, and when that animation completes it makes the collider a trigger, plays
 * the collapse animation and, after LayerChangeDelay, moves the object to another layer. A Spine
 * animation event named platform_break_sound plays the break-off sound. On respawn a broken
 * platform replaces itself with a fresh prefab copy at the same position, rotation and parent,
 * then destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Spine.Unity;
using UnityEngine;


//normal platform, that collapses after some time of standing on it
public class BreakablePlatformSystemHub : SystemHub
{
    //To prevent multiple triggerings of breakdown
    [Tooltip("To prevent multiple triggerings of breakdown")]
    public bool BreakdownAlreadyStarted;
    
    [Header("Animation stuff")]
    
    //Object that holds Spine's Skeleton Animation script
    [Tooltip("Object that holds Spine's Skeleton Animation script")]
    public SkeletonAnimation SkeletonAnimation;
    public BreakablePlatformSystemHub BreakablePlatformPrefab;

    [Tooltip("Sound of the breaking platform")]
    public AudioSource BreakoffSoundSource;

    [Header("Breakdown params")]

    [Tooltip("Delay (in seconds) before this platform starts to break down")]
    public float BreakdownDelay = 2;
    public bool ChangeLayerOnDeath = true;
    public string LayerToChangeTo = "Default";
    public float LayerChangeDelay = 1;

    [Tooltip("Name of the idle animation"), SpineAnimation("", "SkeletonAnimation", true)]
    public string StationaryAnimationName = "stationary";
    
    [Tooltip("Name of the break animation"), SpineAnimation("", "SkeletonAnimation", true)]
    public string BreakdownAnimationName = "before_collapse";
    
    [Tooltip("Name of the collapse animation"), SpineAnimation("", "SkeletonAnimation", true)]
    public string CollapseAnimationName = "collapse";

    [Header("CameraShake")]
    
    [Tooltip("Whether the camera should shake")]
    public bool ShakeCamera;

    [Tooltip("Intensity of camera shake")]
    public float CameraShakeIntensity = 0.007f;
    
    [Tooltip("Decay of camera shake")]
    public float CameraShakeDecay = 0.0002f;

    /// <summary>
    /// Set as soon as the breakdown is triggered, not when it ends, so a respawn during the delay
    /// also replaces the platform.
    /// </summary>
    private bool AlreadyBroken;
    private int OriginalLayerId;
    private IEnumerator LayerChangeCoroutine;

    public override void Start()
    {
        base.Start();
        
        SkeletonAnimation.state.SetAnimation(0, StationaryAnimationName, true);
        OriginalLayerId = gameObject.layer;

        SkeletonAnimation.AnimationState.Event += SpineEventCallback;
    }

    private void SpineEventCallback(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        // A Spine event's ToString gives its name, so the case label matches the event name set in
        // the animation.
        switch (e.ToString())
        {
            case "platform_break_sound":
                if (BreakoffSoundSource.clip != null)
                {
                    BreakoffSoundSource.Play();
                }
                break;
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerStepsOnPlatform, this);
        this.Subscribe<RespawnStartsEvent>(OnRespawnStarts);
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        if (AlreadyBroken)
        {
            // A new copy is made instead of resetting this one; the copy's own Start sets the
            // stationary animation again.
            var broken = Instantiate(BreakablePlatformPrefab, transform.position, transform.rotation);
            broken.transform.parent = transform.parent;
            broken.GetComponent<Collider2D>().isTrigger = false;

            if (ChangeLayerOnDeath)
            {
                if (LayerChangeCoroutine != null)
                {
                    // Cancels a layer change still waiting on LayerChangeDelay; the copy gets the
                    // layer this platform had at Start.
                    StopCoroutine(LayerChangeCoroutine);
                }
                broken.gameObject.layer = OriginalLayerId;
            }
            
            Destroy(gameObject);
        }
    }

    private void OnPlayerStepsOnPlatform(EventContextBase context)
    {
        // Unsubscribing first makes this run once; the first area event of either kind, from any
        // object, starts the breakdown.
        this.UnsubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerStepsOnPlatform, this);
        AlreadyBroken = true;
        
        StartCoroutine(DestroyThisObject());
    }

    public IEnumerator DestroyThisObject()
    {
        yield return Timeline.WaitForSeconds(BreakdownDelay);

        SkeletonAnimation.state.SetAnimation(0, BreakdownAnimationName, false);
        // The handler stays attached for every later completion, but the name check lets only the
        // end of the breakdown animation act; once the collapse animation is set, its completion
        // no longer matches.
        SkeletonAnimation.state.Complete += entry =>
        {
            if (SkeletonAnimation.AnimationName == BreakdownAnimationName)
            {
                GetComponent<Collider2D>().isTrigger = true;

                if (ChangeLayerOnDeath)
                {
                    LayerChangeCoroutine = ChangeLayer();
                    StartCoroutine(LayerChangeCoroutine);
                }
                
                SkeletonAnimation.state.SetAnimation(0, CollapseAnimationName, false);
            }
        };
    }

    IEnumerator ChangeLayer()
    {
        yield return Timeline.WaitForSeconds(LayerChangeDelay);
        gameObject.layer = LayerMask.NameToLayer(LayerToChangeTo);
    }
}
