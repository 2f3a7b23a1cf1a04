/*
 * Plays a configured mix of media when one of its handlers fires: a sound bundle, which can first
 * be announced as narrator speech, a Spine animation after a delay, and a camera shake preset.
 * Play counts each firing against NumberOfRepeats, where zero means unlimited, and OnRespawnStarts
 * resets that count. When an initial animation is used, Start loops it and hooks Spine state
 * callbacks, so that the triggered animation can hand over to a final one and the object can be
 * hidden when an animation ends.
 */
using Spine;
using Spine.Unity;
using UnityEngine;



[System.Obsolete]
public class PlayMediaWhenEventComes : MyBehaviour
{
    [HeaderAttribute("Events that trigger this")]
    public bool TriggeredByArea;
    public bool TriggeredByDeath;
    public bool TriggeredByInteractButton;
    public bool TriggeredByHealthLowerThanThreshold;
    public bool TriggeredByBattleArenaCleared;
    /// <summary>
    /// Health counts as crossing this value only on the hit that takes it from at or above it to
    /// below it.
    /// </summary>
    public int HealthThreshold = 2;
    /// <summary>
    /// In OnAreaEvent an empty name accepts any area; arena names are compared ignoring case, area
    /// names exactly.
    /// </summary>
    public string AreaName = string.Empty;
    /// <summary>
    /// When set, OnRespawnStarts resets the play count and restarts the initial animation.
    /// </summary>
    public bool Respawn = true;
    public bool IsNarratorSpeech;

    [HeaderAttribute("Repetitions - how many times")]
	public int NumberOfRepeats = 0;
	public int CurrentRepeatNumber = 0;
	public AudioSystem.SoundBundle SoundsBundle;

    [HeaderAttribute("Sounds to play")]
    public bool PlaySound = true;

    [HeaderAttribute("Animations to play")]
    public bool PlayAnimation;
    [Tooltip("Object that holds Spine's Skeleton Animation script")]
    public SkeletonAnimation SkeletonAnimation;
    public bool UseInitialAnimation;
    [SpineAnimation("", "SkeletonAnimation", true)]
    [Tooltip("Name of the animation that plays initially, until the trigger is received")]
    public string InitialAnimation;
    [SpineAnimation("", "SkeletonAnimation", true)]
    [Tooltip("Name of the animation that plays when the trigger is received")]
    public string TriggeredAnimation;
    public float TriggeredAnimationDelay;
    public bool loop;
    public bool UseFinalAnimation;
    [SpineAnimation("", "SkeletonAnimation", true)]
    [Tooltip("Name of the animation that plays at the end, after the triggered animation is finished")]
    public string FinalAnimation;
    public bool DisableObjectOnFinish;

    [HeaderAttribute("Camera Shake")]
    public bool ShakeCamera;
    [Tooltip("Preset name when CameraPro2D is used.")]
    public string ShakePresetName;
    public float ShakeIntensity = 1f;
    public float ShakeDecay = 0.02f;
    [Tooltip("Don't change this until you know what it's doing. Determines how often is the Shake method called, effectively the 'FPS' of shaking.")]
    public float ShakePeriod = 0.02f;

    public override void Start()
    {
        base.Start();
        // The Spine callbacks are attached only here, so FinalAnimation and DisableObjectOnFinish
        // take effect only when UseInitialAnimation is on.
        if (PlayAnimation && UseInitialAnimation)
        {
			if(SkeletonAnimation.state != null)
			{
				SkeletonAnimation.state.SetAnimation(0, InitialAnimation, true);

				SkeletonAnimation.state.Event += HandleAnimationEvents;
				SkeletonAnimation.state.End += DisableAnimationObject;
			}
			else
			{
				Log("Animation state is null");
			}
		}
    }
    
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
    }

    private void OnBattleArenaCleared(EventContextBase context)
    {
        var contextCasted = context as BattleArenaContext;
        // Compare with ignoreCase true returns 0 for names that differ only in case.
        if (string.Compare(contextCasted.BattleArenaName, AreaName, true) == 0)
        {
            Play();
        }
    }

    private void OnAreaEvent(EventContextBase context)
    {
        AreaEventContext contextCasted = context as AreaEventContext;
        var source = contextCasted.Source as AreaEnterExitTrigger;
        // Skips only a source that is an AreaEnterExitTrigger with a different name while AreaName
        // is set; any other source plays.
        if (source != null && AreaName != string.Empty && source.AreaName != AreaName)
        {
            return;
        }
        Play();
        
    }

    private void OnHealthChanges(EventContextBase context)
    {
        var contextCasted = (HealthChangesContext)context;
        if (contextCasted.CurrentHealth <= 0)
        {
            if (TriggeredByDeath)
            {
                Play();
            }
        }
        else if (TriggeredByHealthLowerThanThreshold)
        {
            // With threshold 2, health going from 3 to 1 gives 1 < 2, a change of -2 and 1 + 2 = 3
            // >= 2, so it plays; a later hit from 1 to 0 goes to the death branch instead.
            if (contextCasted.CurrentHealth < HealthThreshold && contextCasted.HealthChange < 0 && contextCasted.CurrentHealth + -1 * contextCasted.HealthChange >= HealthThreshold)
            {
                Play();
            }
        }
    }

    private void OnButtonTriggerFires(EventContextBase context)
    {
        Log("Triggered by button press");
        Play();
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        if (Respawn)
        {
            // hide the animation and show it after respawn for it to restart
            CurrentRepeatNumber = 0;
            if (PlayAnimation)
            {
                
                SkeletonAnimation.GetComponent<MeshRenderer>().enabled = false;
                SkeletonAnimation.GetComponent<MeshRenderer>().enabled = true;
                if (UseInitialAnimation)
                {
                    SkeletonAnimation.state.SetAnimation(0, InitialAnimation, true);
                }
            }
        }
    }
    
    private void Play()
    {
        if (NumberOfRepeats == 0 || CurrentRepeatNumber < NumberOfRepeats)
        {
            Log("Playing media");
            // Counted before any media is checked, so a firing uses up a repeat even when every
            // play flag is off.
            ++CurrentRepeatNumber;
            if (PlaySound)
            {
                Log("Playing sound");
                if (IsNarratorSpeech)
                {
                    // The narrator event is sent before the bundle starts and carries the bundle's
                    // name.
                    this.Notify<GALDEVIO.OnNaratorSpeechStartEvent>(new GALDEVIO.OnNaratorSpeechStartEventContext(this, SoundsBundle.BundleName), false);
                }
                AudioSystem.Instance.PlaySoundBundle(SoundsBundle);
            }
            if (PlayAnimation)
            {
                Log("Playing animation");
                StartCoroutine(PlayDelayedAnimation());
            }
            if (ShakeCamera)
            {
                Log("Shaking Camera");
                Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ShakeUsingPreset(this.ShakePresetName);
            }
        }
    }

    /// <summary>
    /// Waits for the delay, reactivates the object if an earlier end callback hid it, then plays
    /// the triggered animation with the loop flag.
    /// </summary>
    private System.Collections.IEnumerator PlayDelayedAnimation()
    {
        yield return Timeline.WaitForSeconds(TriggeredAnimationDelay);

        if (!SkeletonAnimation.gameObject.activeSelf)
        {
            SkeletonAnimation.gameObject.SetActive(true);
        }

        SkeletonAnimation.state.SetAnimation(0, TriggeredAnimation, loop);
    }

    /// <summary>
    /// Runs on any Spine event raised during the triggered animation, not on its completion, and
    /// switches to the final animation, played once.
    /// </summary>
    private void HandleAnimationEvents(TrackEntry entry, Spine.Event e)
    {
        if (SkeletonAnimation.AnimationName == TriggeredAnimation)
        {
            if (UseFinalAnimation)
            {
                SkeletonAnimation.state.SetAnimation(0, FinalAnimation, false);
            }
        }
    }

    /// <summary>
    /// Looks at the skeleton's current AnimationName rather than the ending entry, and hides the
    /// object when that is the final animation (if one is used) or the triggered animation.
    /// </summary>
    private void DisableAnimationObject(TrackEntry entry)
    {
        if (!DisableObjectOnFinish)
        {
            return;
        }
        if (UseFinalAnimation && SkeletonAnimation.AnimationName == FinalAnimation)
        {
            SkeletonAnimation.gameObject.SetActive(false);
        }
        else
        {
            if (SkeletonAnimation.AnimationName == TriggeredAnimation)
            {
                SkeletonAnimation.gameObject.SetActive(false);
            }
        }
    }
}
