using UnityEngine;

using Spine.Unity;

/// <summary>
/// This class implements a simple platform that can be broken by a falling object and lets the player through.
/// Can be purely visual (sprite based) or have a destruction animation (skeletal).
/// </summary>
public class BreakablePlatform : MyBehaviour
{
    /// <summary>
    /// Filled in Start from this object's own components, so the platform needs a BoxCollider2D,
    /// and a SpriteRenderer when no Animator is set.
    /// </summary>
    [HideInInspector]
    public BoxCollider2D Collider;
    public SkeletonAnimation Animator;
    public string IntactAnimationName;
    public string BrokenAnimationName;
    public Sprite BrokenSprite;
    public Sprite IntactSprite;
    public AudioSource PlatformSoundSource;
    public ShootableObjectSystemHub ObjectToBreak;
    [HideInInspector]
    public SpriteRenderer Renderer;

    public override void Start()
    {
        base.Start();

        Collider = GetComponent<BoxCollider2D>();
        Renderer = GetComponent<SpriteRenderer>();
        if (Animator != null)
        {
            // With a skeletal animation the sound is timed by a Spine event; without one it is
            // played directly in SetState.
            Animator.AnimationState.Event += SpineEventCallback;
        }

    }

    /// <summary>
    /// Implements spine event polling.
    /// Used by certain animations to define when certain events happen.
    /// </summary>
    /// <param name="trackEntry"></param>
    /// <param name="e"></param>
    private void SpineEventCallback(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        switch (e.ToString())
        {
            case "platform_break_sound":
                // PlatformSoundSource must be assigned even if it has no clip, because it is read
                // here unconditionally.
                if (PlatformSoundSource.clip != null)
                {
                    PlatformSoundSource.Play();
                }
                break;
        }

    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.Subscribe<BreakablePlatformHitEvent>(OnHit);
    }

    private void OnHit(EventContextBase context)
    {
        BreakablePlatformEventContext ctx = context as BreakablePlatformEventContext;
        // Every platform hears every hit event; only the one whose ObjectToBreak is the falling
        // object breaks.
        if (ObjectToBreak == ctx.FallingObject)
        {
            SetState(true);
        }
    }

    /// <summary>
    /// Inform the platform there's something above it.
    /// Change the animation/sprite and disable collider.
    /// </summary>
    /// <param name="broken"></param>
    public void SetState(bool broken)
    {
        if (broken)
        {
            Collider.enabled = false;
            if (Animator == null)
            {
                // Without a broken sprite the renderer is hidden outright, and restoring the
                // intact state re-enables it.
                if (BrokenSprite != null)
                {
                    Renderer.sprite = BrokenSprite;
                }
                else
                {
                    Renderer.enabled = false;
                }
                if (PlatformSoundSource.clip != null)
                {
                    PlatformSoundSource.Play();
                }
            }
            else
            {
                Animator.AnimationState.SetAnimation(0, BrokenAnimationName, false);
            }
        }
        else
        {
            Collider.enabled = true;
            if (Animator == null)
            {
                Renderer.enabled = true;
                if (IntactSprite != null)
                {
                    Renderer.sprite = IntactSprite;
                }
            }
            else
            {
                Animator.AnimationState.SetAnimation(0, IntactAnimationName, false);
            }
        }
    }
}
