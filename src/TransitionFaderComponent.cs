/*
 * Blacks out and restores the screen on FadeOutRequestEvent and FadeInRequestEvent. It works
 * either through an Animator on a full-screen image (the GUI fade) or through the ProCamera2D
 * camera transitions. A fade-out request with a non-negative Duration runs a full out-hold-in
 * cycle, while a negative Duration only darkens and leaves a later FadeInRequestEvent to reverse
 * it. GUIFaded records which mode the last fade-out used, so the fade-in picks the same one.
 * Finish callbacks are kept in fields, run once at the matching point and then cleared, and each
 * public fade entry stops all running coroutines before it starts its own.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TransitionFaderComponent : UIComponentBase
{
    public Image TransitioningImage;
    /// <summary>
    /// Looked up in Start from the GameObject of TransitioningImage. The GUI fade drives its
    /// FadingEnabled and FadeToBlack bools.
    /// </summary>
    private Animator FaderAnimator;

    /// <summary>
    /// Only the camera path uses these. OnFadeIn and OnFadeOut overwrite them whenever a request
    /// carries a positive TransitionDuration, and the new value persists for later fades.
    /// </summary>
    public float TransitionEnterDuration = 1f;
    public float TransitionExitDuration = 1f;

    /// <summary>
    /// Set by each fade-out and read by FadeInCoroutine to choose which mode to undo.
    /// </summary>
    private bool GUIFaded = false;

    /// <summary>
    /// A request with a null callback leaves the stored one in place, so a callback from an earlier
    /// request can still fire at a later fade.
    /// </summary>
    private Action FadeOutFinishAction;
    private Action FadeInFinishAction;

    public override void Start()
    {
        base.Start();
        FaderAnimator = TransitioningImage.GetComponent<Animator>();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<FadeInRequestEvent>(OnFadeIn, false);
        this.Subscribe<FadeOutRequestEvent>(OnFadeOut, false);
    }

    private void OnFadeOut(EventContextBase context)
    {
        FadingEventContext fadeContext = context as FadingEventContext;

        // Storing the fade-in callback on a fade-out request lets a single out-hold-in request
        // also carry the action for its reveal.
        if(fadeContext.FadeInFinishAction != null)
        {
            FadeInFinishAction = fadeContext.FadeInFinishAction;
        }

        if(fadeContext.FadeOutFinishAction != null)
        {
            FadeOutFinishAction = fadeContext.FadeOutFinishAction;
        }

        if (fadeContext.TransitionDuration > 0f)
        {
            TransitionExitDuration = fadeContext.TransitionDuration;
        }

        // Example: Duration 2 with FadeGUI true runs 1.5 s of darkening, the fade-out callback, a
        // 2 s hold and a 1.5 s reveal, so 5 s plus Delay. Duration -1 only darkens.
        if (fadeContext.Duration >= 0f)
        {
            FadeForSeconds(fadeContext.FadeGUI, fadeContext.Duration, fadeContext.Delay, fadeContext);
        }
        else
        {
            FadeOut(fadeContext.FadeGUI, fadeContext.Delay, fadeContext);
        }
    }

    private void OnFadeIn(EventContextBase context)
    {
        FadingEventContext fadeContext = context as FadingEventContext;

        if (fadeContext.FadeInFinishAction != null)
        {
            FadeInFinishAction = fadeContext.FadeInFinishAction;
        }

        if (fadeContext.TransitionDuration > 0f)
        {
            TransitionEnterDuration = fadeContext.TransitionDuration;
        }

        FadeIn(fadeContext);
    }

    /// <summary>
    /// The empty overrides keep the base Show and Hide from toggling this GameObject, for example
    /// when OnComponentDisable calls Hide. The fader therefore stays active to run its coroutines.
    /// </summary>
    public override void Show()
    {

    }

    public override void Hide()
    {

    }

    public void FadeOut(bool guiFader, float delay = 0f, FadingEventContext eventContext = null)
    {
        // Stopping everything first means a cancelled fade never reaches its finish callbacks,
        // which stay stored for the next fade.
        StopAllCoroutines();
        StartCoroutine(FadeToBlack(guiFader, delay, eventContext));
    }

    public void FadeIn(FadingEventContext eventContext = null)
    {
        StopAllCoroutines();
        StartCoroutine(FadeInCoroutine(eventContext));
    }

    public void FadeForSeconds(bool guiFader, float duration, float delay = 0f, FadingEventContext eventContext = null)
    {
        StopAllCoroutines();
        StartCoroutine(FadeForSecondsCoroutine(guiFader, duration, delay, eventContext));
    }

    private IEnumerator FadeForSecondsCoroutine(bool guiFader, float duration, float delay = 0f, FadingEventContext eventContext = null)
    {
        // The mode is recorded before the delay, so a fade-in that arrives during the wait already
        // uses it.
        GUIFaded = guiFader;
        yield return Timeline.WaitForSeconds(delay);
        if (guiFader)
        {
            TransitioningImage.enabled = true;
            FaderAnimator.SetBool("FadingEnabled", true);
            FaderAnimator.SetBool("FadeToBlack", true);

            // The GUI path uses fixed 1.5 s waits, and the transition durations have no effect on
            // it.
            yield return Timeline.WaitForSeconds(1.5f);

            if (FadeOutFinishAction != null)
            {
                FadeOutFinishAction();
                FadeOutFinishAction = null;
            }

            if(eventContext != null)
            {
                // Faded marks on the request context that the screen is now dark. It returns to
                // false after the reveal.
                eventContext.Faded = true;
            }

            yield return Timeline.WaitForSeconds(duration);
            FaderAnimator.SetBool("FadeToBlack", false);
            yield return Timeline.WaitForSeconds(1.5f);

            if (FadeInFinishAction != null)
            {
                FadeInFinishAction();
                FadeInFinishAction = null;
            }

            if (eventContext != null)
            {
                eventContext.Faded = false;
            }

            // The image stays enabled while the reveal animation plays and is turned off only once
            // it has finished.
            TransitioningImage.enabled = false;
        }
        else
        {
            // The duration is written before TransitionExit starts, and the wait reads it back, so
            // the fade-out callback runs when the exit has had that long.
            ProCamera2DTransitionsFX.Instance.DurationExit = TransitionExitDuration;
            ProCamera2DTransitionsFX.Instance.TransitionExit();
            yield return Timeline.WaitForSeconds(ProCamera2DTransitionsFX.Instance.DurationExit);

            if (FadeOutFinishAction != null)
            {
                FadeOutFinishAction();
                FadeOutFinishAction = null;
            }

            if (eventContext != null)
            {
                eventContext.Faded = true;
            }
            yield return Timeline.WaitForSeconds(duration);

            ProCamera2DTransitionsFX.Instance.DurationEnter = TransitionEnterDuration;
            ProCamera2DTransitionsFX.Instance.TransitionEnter();
            yield return Timeline.WaitForSeconds(ProCamera2DTransitionsFX.Instance.DurationEnter);

            if (FadeInFinishAction != null)
            {
                FadeInFinishAction();
                FadeInFinishAction = null;
            }

            if (eventContext != null)
            {
                eventContext.Faded = false;
            }
        }
    }

    /// <summary>
    /// Runs the same darkening steps as the first half of FadeForSecondsCoroutine, but the screen
    /// stays dark until a fade-in request arrives.
    /// </summary>
    private IEnumerator FadeToBlack(bool guiFader, float delay = 0f, FadingEventContext eventContext = null)
    {
        GUIFaded = guiFader;
        yield return Timeline.WaitForSeconds(delay);
        if (guiFader)
        {
            TransitioningImage.enabled = true;
            FaderAnimator.SetBool("FadingEnabled", true);
            FaderAnimator.SetBool("FadeToBlack", true);
            yield return Timeline.WaitForSeconds(1.5f);

            if (FadeOutFinishAction != null)
            {
                FadeOutFinishAction();
                FadeOutFinishAction = null;
            }

            if (eventContext != null)
            {
                eventContext.Faded = true;
            }
        }
        else
        {
            ProCamera2DTransitionsFX.Instance.DurationExit = TransitionExitDuration;
            ProCamera2DTransitionsFX.Instance.TransitionExit();
            
            yield return Timeline.WaitForSeconds(ProCamera2DTransitionsFX.Instance.DurationExit);

            if (FadeOutFinishAction != null)
            {
                FadeOutFinishAction();
                FadeOutFinishAction = null;
            }

            if (eventContext != null)
            {
                eventContext.Faded = true;
            }
        }
    }

    private IEnumerator FadeInCoroutine(FadingEventContext eventContext = null)
    {
        // GUIFaded keeps its value after the reveal, so a second fade-in repeats the same mode.
        if (GUIFaded)
        {
            // Clearing FadeToBlack plays the reveal. The GUI fade-in waits 1 s here, against 1.5 s
            // inside FadeForSecondsCoroutine.
            FaderAnimator.SetBool("FadeToBlack", false);
            yield return Timeline.WaitForSeconds(1f);

            if (FadeInFinishAction != null)
            {
                FadeInFinishAction();
                FadeInFinishAction = null;
            }

            if (eventContext != null)
            {
                eventContext.Faded = false;
            }

            TransitioningImage.enabled = false;
        }
        else
        {
            ProCamera2DTransitionsFX.Instance.DurationEnter = TransitionEnterDuration;
            ProCamera2DTransitionsFX.Instance.TransitionEnter();
            yield return Timeline.WaitForSeconds(ProCamera2DTransitionsFX.Instance.DurationEnter);

            if (FadeInFinishAction != null)
            {
                FadeInFinishAction();
                FadeInFinishAction = null;
            }

            if(eventContext != null)
            {
                eventContext.Faded = false;
            }
        }
    }

    
}
