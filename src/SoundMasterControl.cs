using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// This is a singleton class which takes care of most music and sound controls
/// 
/// It currently implements:
/// 1) Music for different scenes
///     a) A music source for the main menu
///     b) A music source for normal levels
///     c) A music source for the battle arenas
///     d) Switching between these is done with mixer snapshot transitions
///  2) Audio Mixer groups to allow for player to adjust volume for different audio categories
///     a) Changing them requires changing the corresponding .mixer assets. There's 4, each associated with one general category.
///     b) Changing them through in-world effects should be doable using snapshot transitions, but it needs testing
/// 3) Voiceovers that can be linked to events
/// 4) A tool to define a group of EventAudioClips to be called and plays a randomly selected audioclip from the collection
///     a) The class is located inside SoundMasterControl.cs
/// </summary>
public class SoundMasterControl : MyBehaviour {

    #region Instance

    /// <summary>
    /// The newest instance to set this wins; the previous one is destroyed.
    /// </summary>
    private static SoundMasterControl singleton;
    public static SoundMasterControl Instance
    {
        get { return singleton; }
        set
        {
            if (singleton != null && singleton != value)
            {
                // Destroys only the component, not its GameObject.
                Destroy(singleton);
            }

            singleton = value;
        }
    }

    #endregion

    [Header("Mixers")]
    public AudioMixer MasterMixer; // You can put other mixer groups here to control them differently. E.g. 
        // Master > Music > MainMusic
        // Master > Music > Arena
        // Master > Music > MainMenu
        // And then link other sources to different groups to control them differently
    public AudioMixer MusicMixer, SFXMixer, VoiceoverMixer;

    [Header("Specific Audio Sources")]
    public AudioSource NarratorSource;
    public AudioSource DialogueSource; // Used for conversations in the main menu.

    [Header("Music Settings")]
    public AudioSource LevelMusicSource;
    public AudioSource MainMenuMusicSource, BattleMusicSource;

    public AudioClip MainMenuMusic;

    public AudioMixerSnapshot MainMenuMusicSnapshot, LevelMusicSnapshot, BattleArenaMusicSnapshot;

    public float MenuToGameTransitionTime = 0.5f, GameToMenuTransitionTime = 0.2f;
    public float LevelToBattleTransitionTime = 4.0f, BattleToLevelTransitionTime = 3.0f;


    #region Unity Functions
    public override void Start()
    {
        base.Start();

        // Other components read Instance, so anything that touches it before this Start runs sees
        // null or an older instance.
        Instance = this;

        // Every start begins in the main menu mix with the menu music playing.
        MainMenuMusicSnapshot.TransitionTo(0.2f);
        MainMenuMusicSource.clip = MainMenuMusic;
        MainMenuMusicSource.Play();
    }

    #endregion

    #region Mixer Functions

    public void MasterVolumeChanged(float amount)
    {
        // Maps a 0..1 slider onto -80..20 dB: 0 gives -80, 0.8 gives 0 dB, 1 gives +20.
        float VolumeThing = (Mathf.Clamp01(amount) * 100) - 80.0f;

        // The name must match a parameter exposed on MasterMixer; SetFloat returns false when it
        // isn't found.
        MasterMixer.SetFloat("MasterVolume", VolumeThing);
    }

    public void MusicVolumeChanged(float amount)
    {
        float VolumeThing = (Mathf.Clamp01(amount) * 100) - 80.0f;

        MasterMixer.SetFloat("MusicVolume", VolumeThing);
    }

    public void SFXVolumeChanged(float amount)
    {
        float VolumeThing = (Mathf.Clamp01(amount) * 100) - 80.0f;

        MasterMixer.SetFloat("SFXVolume", VolumeThing);
    }

    public void VoiceoverVolumeChanged(float amount)
    {
        float VolumeThing = (Mathf.Clamp01(amount) * 100) - 80.0f;

        MasterMixer.SetFloat("VoiceoverVolume", VolumeThing);
    }

    #endregion

    #region EventSubscriptions

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<SetSnapshotEvent>(OnSetSnapshot);
        Subscribe<SetLevelMusicEvent>(OnLevelMusicSet);
        Subscribe<BattleEnteredEvent>(OnBattleEnter);
        Subscribe<BattleEndsEvent>(OnBattleEnds);

        Subscribe<MainMenuInto>(OnMainMenuOpen);
        // Closing any GUI window switches to the level mix, not only closing the main menu.
        Subscribe<InputCloseGUIWindowEvent>(OnMainMenuClose);
    }

    void OnMainMenuClose(EventContextBase context)
    {
        LevelMusicSnapshot.TransitionTo(MenuToGameTransitionTime);
    }

    void OnMainMenuOpen(EventContextBase context)
    {
        // Stop before Play restarts the menu music from the beginning.
        MainMenuMusicSource.Stop();
        MainMenuMusicSource.Play();
        MainMenuMusicSnapshot.TransitionTo(GameToMenuTransitionTime);
    }

    void OnBattleEnds(EventContextBase context)
    {
        LevelMusicSnapshot.TransitionTo(BattleToLevelTransitionTime);
    }

    /// <summary>
    /// The context must be a MusicEventContext; another type makes the cast null and throws when
    /// its clip is read.
    /// </summary>
    void OnBattleEnter(EventContextBase context)
    {
        MusicEventContext ConcreteContext = context as MusicEventContext;

        BattleMusicSource.Stop();
        // The clip can only be swapped while stopped, so Stop comes first.
        BattleMusicSource.clip = ConcreteContext.MusicClip;
        BattleMusicSource.Play();
        BattleArenaMusicSnapshot.TransitionTo(LevelToBattleTransitionTime);
    }

    void OnLevelMusicSet(EventContextBase context)
    {
        MusicEventContext ConcreteContext = context as MusicEventContext;

        LevelMusicSource.Stop();
        LevelMusicSource.clip = ConcreteContext.MusicClip;
        LevelMusicSource.Play();
        LevelMusicSnapshot.TransitionTo(MenuToGameTransitionTime);
    }

    void OnSetSnapshot(EventContextBase context)
    {
        SnapshotEventContext ConcreteContext = context as SnapshotEventContext;

        // Each channel's snapshot is optional; a null one leaves that channel's mix as it is.
        if(ConcreteContext.MusicSnapshot != null)
        {
            ConcreteContext.MusicSnapshot.TransitionTo(ConcreteContext.MusicTransitionTime);
        }
        if (ConcreteContext.SFXSnapshot != null)
        {
            ConcreteContext.SFXSnapshot.TransitionTo(ConcreteContext.SFXTransitionTime);
        }
        if (ConcreteContext.VoiceSnapshot != null)
        {
            ConcreteContext.VoiceSnapshot.TransitionTo(ConcreteContext.VoiceTransitionTime);
        }
    }

    #endregion

    #region Other Functions

    public void PlayDialogueLine(AudioClip line)
    {
        // Only one dialogue line plays at a time; a new line cuts off the current one.
        if(DialogueSource.isPlaying)
        {
            DialogueSource.Stop(); // You can't really have two conversations playing
        }
        // A null line still stops the current dialogue, which makes it usable as a silence call.
        if (null != line)
        {
            DialogueSource.PlayOneShot(line);
        }
    }

    
    /// <summary>
    /// Class used for grouping different audioclips together, and playing them back randomly with different settings
    /// </summary>
    [System.Serializable]
    public class AudioClipSet
    {
        [Tooltip("A set of sounds to be chosen from.")]
        public AudioClip[] AudioSet; // Choose between these sounds during an event
        [Range(0.0f, 1.0f)] public float Volume = 1.0f;
        public float Pitch = 1.0f;


        /// <summary>
        /// Plays a random sound from the given set
        /// </summary>
        /// <param name="source">The audiosource which will play back the selected audio</param>
        /// <returns>Whether a sound was played</returns>
        public bool PlaySound(AudioSource source)
        {
            if(AudioSet == null || AudioSet.Length == 0)
            {
                return false;
            }

            if (source == null)
            {
                return false;
            }

            // Volume and pitch are set on the shared source itself, so they stay in effect for
            // anything else later played through it.
            source.volume = Volume;
            source.pitch = Pitch;
            // The int overload excludes the upper bound, so every index in the array is reachable.
            int RandomChoice = Random.Range(0, AudioSet.Length); // So, we don't have to play back the same one over and over again
            source.clip = AudioSet[RandomChoice];
            // Play replaces whatever that source was playing.
            source.Play();

            return true;
        }
    }

    #endregion
}
