/*
 * Fades a sprite between fully visible and fully transparent when something enters or leaves its
 * area, and restores the starting visibility when a respawn starts. The area handler flips the
 * target alpha and records the current one, and PausableUpdate then moves the alpha toward it on
 * Timeline time until it arrives.
 */
using UnityEngine;
public class InteriorFader : MyBehaviour
{
    SpriteRenderer SpriteRenderer;
    public bool InitiallyVisible = true;
    public float FadeSpeed = 2;
    public bool EnableSpriteRendererOnStart = true;

    float FadingProgress;
    float FadingTarget = 1;
    float CurrentAlpha = 1;
    bool CurrentlyFading;
    bool CurrentlyVisible;

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        //Get sprite renderer of the object
        SpriteRenderer = GetComponent<SpriteRenderer>();

        //Set the initial values of visibility
        SetInitialVisibility();

        if (EnableSpriteRendererOnStart)
            SpriteRenderer.enabled = true;
    }

    public override void PausableUpdate()
    {
        base.PausableUpdate();

        //Do the actual alpha fade, if it's needed
        if (CurrentlyFading)
        {
            Log(SpriteRenderer);

            // Lerp clamps its factor at one: with FadeSpeed 2 and 0.1-second steps the alpha goes
            // 1, 0.8, 0.6 and reaches 0 on the fifth frame. Red, green and blue are always written
            // as white.
            SpriteRenderer.color = new Color(1, 1, 1, Mathf.Lerp(CurrentAlpha, FadingTarget, FadingProgress + Timeline.deltaTime * FadeSpeed));
            FadingProgress += Timeline.deltaTime * FadeSpeed;
            if (Mathf.Approximately(SpriteRenderer.color.a, FadingTarget))
            {
                FadingProgress = 0;
                CurrentlyFading = false;
            }
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<ObjectEntersOrExitsAreaEvent>(ObjectEntersOrExitsArea);
        Subscribe<RespawnStartsEvent>(OnRespawnStarts);
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        SetInitialVisibility();
    }

    //Listen for the object entering
    private void ObjectEntersOrExitsArea(EventContextBase context)
    {
        AreaEventContext contexte = (AreaEventContext)context;

        // && binds tighter than ||: entering starts a fade only while visibility matches the
        // initial state, and leaving only while it differs, so repeated enters or exits do
        // nothing.
        if (contexte.IsEntering && CurrentlyVisible == InitiallyVisible || !contexte.IsEntering && CurrentlyVisible != InitiallyVisible)
        {
            CurrentlyFading = true;
            CurrentlyVisible = !CurrentlyVisible;
            CurrentAlpha = SpriteRenderer.color.a;
            FadingProgress = 0;
            FadingTarget = 1 - FadingTarget;
        }
    }

    void SetInitialVisibility()
    {
        FadingTarget = InitiallyVisible ? 1 : 0;
        CurrentlyVisible = InitiallyVisible;
        SpriteRenderer.color = new Color(1, 1, 1, FadingTarget);
    }
}
