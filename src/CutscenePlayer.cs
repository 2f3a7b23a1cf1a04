/*
 * Plays a MovieTexture cutscene on this object's RawImage when either cutscene event arrives, and
 * announces start and end through Notify. Skip inputs are subscribed only after
 * DelayBeforeSkippable seconds. Any of those inputs, or Update noticing that the movie has
 * stopped, ends the cutscene. The SubscribedForInputEvents flag keeps subscribing and
 * unsubscribing paired, so the skip handlers are never added twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CutscenePlayer : MyBehaviour
{
    [SerializeField]
    MovieTexture Cutscene;
    RawImage ThisRawImage;
    /// <summary>
    /// Seconds from the start of playback until skip inputs are listened to.
    /// </summary>
    public float DelayBeforeSkippable = 2f;
    public bool SkipCutscenesInEditor = true;
    bool CutsceneStarted;

    bool PlayingAudioClip;
    bool SubscribedForInputEvents;
    AudioSource UsedAudioSource;

    public override void Start()
    {
        base.Start();
        // The image stays hidden until a cutscene starts.
        ThisRawImage = GetComponent<RawImage>();
        ThisRawImage.enabled = false;
    }

    public override void Update()
    {
        base.Update();
        // Polls for the movie finishing on its own. The flag is cleared first so this branch does
        // not repeat on the next frame.
        if (CutsceneStarted && Cutscene.isPlaying == false)
        {
            CutsceneStarted = false;
            EndCutscene();
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<PlayerEntersCutsceneTriggerEvent>(OnCutscene);
        Subscribe<TriggerCutsceneEvent>(OnCutscene);
    }

    /// <summary>
    /// The flag makes this idempotent, so repeated cutscenes do not stack duplicate OnSkip
    /// handlers.
    /// </summary>
    void SubscribeForInputEvents()
    {
        if(SubscribedForInputEvents == false)
        {
            Subscribe<InputJumpOrContinueEvent>(OnSkip);
            Subscribe<InputSprintStartEvent>(OnSkip);
            Subscribe<InputDrawWeaponEvent>(OnSkip);
            Subscribe<InputBloodsuckingOrBackEvent>(OnSkip);
            Subscribe<InputReloadEvent>(OnSkip);
            Subscribe<InputShootStartEvent>(OnSkip);
            Subscribe<InputCloseAllArenaEvent>(OnSkip);

            SubscribedForInputEvents = true;
        }
    }

    void UnsubscribeFromInputEvents()
    {
        if (SubscribedForInputEvents)
        {
            Unsubscribe<InputJumpOrContinueEvent>(OnSkip);
            Unsubscribe<InputSprintStartEvent>(OnSkip);
            Unsubscribe<InputDrawWeaponEvent>(OnSkip);
            Unsubscribe<InputBloodsuckingOrBackEvent>(OnSkip);
            Unsubscribe<InputReloadEvent>(OnSkip);
            Unsubscribe<InputShootStartEvent>(OnSkip);
            Unsubscribe<InputCloseAllArenaEvent>(OnSkip);

            SubscribedForInputEvents = false;
        }
    }

    /// <summary>
    /// Every skip input shares this handler, and its context is ignored.
    /// </summary>
    void OnSkip(EventContextBase context)
    {
        EndCutscene();
    }

    void OnCutscene(EventContextBase context)
    {
        var playerEnteredTriggerContext = (PlayerEntersCutsceneTriggerContext)context;

        // The coroutine delays wiring skip inputs, so presses within the first
        // DelayBeforeSkippable seconds (2 by default) do not end the cutscene.
        StartCoroutine(WaitBeforeSubscribingForSkipEvents());

        Notify<CutsceneStartsEvent>(new EventContextBase(this));
        ThisRawImage.enabled = true;
        ThisRawImage.texture = Cutscene;
        Cutscene.Play();
        CutsceneStarted = true;
    }

    void EndCutscene()
    {
        // Does nothing when skip inputs are not currently subscribed, for example when the movie
        // ends before the delay elapses.
        UnsubscribeFromInputEvents();
        Notify<CutsceneEndsEvent>(new EventContextBase(this));
        ThisRawImage.enabled = false;
        Cutscene.Stop();

        if(PlayingAudioClip)
        {
            PlayingAudioClip = false;
            AudioSystem.Instance.StopClip(UsedAudioSource);
        }
    }

    IEnumerator WaitBeforeSubscribingForSkipEvents()
    {
        yield return new WaitForSeconds(DelayBeforeSkippable);
        SubscribeForInputEvents();
    }
}
