using System.Collections;
using UnityEngine;

//controls the way the game hints for the player are shown and then hidden
public class HintShowAndHideSystemHub : SystemHub
{
    /// <summary>
    /// When set, a respawn lets the hint be shown again on the next entry.
    /// </summary>
    public bool Respawn;
    
    //Minimum time for which the hint will be shown. Note that the hint will be shown indefinitely if the player stays in hint collider.
    [Tooltip("Minimum time for which the hint will be shown. Note that the hint will be shown indefinitely if the player stays in hint collider.")]
    public float HintDurationSeconds = 5;

    [Tooltip("Speed with which the hint shall be faded in and faded out")]
    public float FadeSpeed = 0.7f;

    //The actual image of the hint that should be shown/hidden
    [Tooltip("The actual image of the hint that should be shown/hidden")]
    private SpriteRenderer HintSpriteRenderer;

    //Flag - hint time has ran out - see hintDurationSeconds. The hint can be hidden now.
    [Tooltip("Flag - hint time has ran out - see hintDurationSeconds. The hint can be hidden now.")]
    private bool HintDurationRanOut;
    private bool PlayerAlreadyEnteredHintArea;
    
    //Flag - player left the hint collider. The hint can be hidden now.
    [Tooltip("Flag - player left the hint collider. The hint can be hidden now.")]
    private bool PlayerAlreadyExitedHintArea;

    //Do we wait until Player exits the hint area or do we hide the hint immediately after the time runs out?
    [Tooltip("Do we wait until Player exits the hint area or do we hide the hint immediately after the time runs out?")]
    public bool WaitForPlayerExitingArea = true;

    //Just holding the progress for fading in/out
    [Tooltip("Just holding the progress for fading in/out")]
    private float FadingProgress = 0;
    
    //Are we currently fading (in/out)?
    [Tooltip("Are we currently fading (in/out)?")]
    private bool Fading = false;

    //Target for alpha while fading, i.e. whether we are fading in or fading out.
    [Tooltip("Target for alpha while fading, i.e. whether we are fading in or fading out.")]
    private float FadingTarget = 0;

    //Storing current alpha
    [Tooltip("Storing current alpha")]
    private float CurrentAlpha = 0;

    public override void Start()
    {
        base.Start();
        
        HintSpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
    }
    
    public override void PausableFixedUpdate()
    {   
        if (Fading)
        {
            // The lerp always runs from the alpha at fade start, so progress 0 to 1 covers the
            // whole fade; at FadeSpeed 0.7 that takes about 1.4 seconds.
            HintSpriteRenderer.color = new Color(1f, 1f, 1f, Mathf.Lerp(CurrentAlpha, FadingTarget, FadingProgress + Timeline.deltaTime * FadeSpeed)); 
            FadingProgress += Timeline.deltaTime * FadeSpeed;

            // Fading ends once alpha reaches the target; Lerp clamps its parameter, so
            // overshooting progress still lands exactly on it.
            if (Mathf.Approximately(HintSpriteRenderer.color.a, FadingTarget))
            {
                FadingProgress = 0;
                Fading = false;
            }
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEntersOrExitsArea, this);
        this.Subscribe<RespawnStartsEvent>(OnRespawnStarts);
    }

    //if player has entered/exited the hint area
    private void OnPlayerEntersOrExitsArea(EventContextBase context)
    {
        AreaEventContext ctx = (AreaEventContext) context;

        // Only the first entry counts; later entries are ignored until a respawn clears the flags.
        if (ctx.IsEntering && !PlayerAlreadyEnteredHintArea)
        {
            PlayerAlreadyEnteredHintArea = true;
            DoFading();
            
            StartCoroutine(WaitForHintDuration());
        }
        else if (!ctx.IsEntering && WaitForPlayerExitingArea && !PlayerAlreadyExitedHintArea)
        {
            PlayerAlreadyExitedHintArea = true;
            // The hint fades out on exit only if the minimum duration has elapsed; otherwise the
            // timer coroutine does it.
            if (HintDurationRanOut)
            {
                DoFading();
            }
        }
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        if (Respawn)
        {
            PlayerAlreadyEnteredHintArea = false;
            PlayerAlreadyExitedHintArea = false;
            HintDurationRanOut = false;
            this.NotifyChildren<RespawnStartsEvent>(context);
        }
    }

    /// <summary>
    /// Start fading once the game time says so.
    /// </summary>
    private IEnumerator WaitForHintDuration()
    {
        yield return Timeline.WaitForSeconds(HintDurationSeconds);
        
        HintDurationRanOut = true;
        
        // The timer fades out if the player already left or the exit is not awaited.
        if (PlayerAlreadyExitedHintArea || !WaitForPlayerExitingArea)
        {
            DoFading();
        }
    }

    /// <summary>
    /// Initializes fading (in/out)
    /// </summary>
    private void DoFading()
    {
        CurrentAlpha = HintSpriteRenderer.color.a;
        Fading = true;
        FadingProgress = 0;
        // Each call flips between fading in and fading out, so calls must alternate show and hide.
        FadingTarget = 1 - FadingTarget;
    }
}
