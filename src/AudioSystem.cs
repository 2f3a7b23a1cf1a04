/*
 * Plays sound bundles through per-channel audio sources that feed an audio mixer, and keeps one
 * music source playing except during cutscenes. PlaySoundBundle picks a source with
 * SelectAudioSource and then starts one PlaySound coroutine per clip. Each coroutine waits out its
 * delay and then plays its clip either as a one-shot or as the source's clip. A looped bundle gets
 * a newly instantiated source, tracked in DynamicAudioSources, which the caller must later pass to
 * DestroyDynamicAudioSource or clear with DestroyAllDynamicAudioSources. Mixer snapshot changes
 * are separate and blend to the given snapshot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioSystem : SystemHub
{
    /// <summary>
    /// Set in Start, so it is null until the first AudioSystem starts; if a second one starts, an
    /// error is logged and the newer one replaces it.
    /// </summary>
    public static AudioSystem Instance;

    [Header("Mute controls (Editor only)")]
    public bool MuteMusic;
    public bool MuteVoiceover;
    public bool MuteNarratorFillIn;
    public bool MuteSFX;

    [Header("Audio Sources and Channels")]
    public AudioMixer MainMixer;
    /// <summary>
    /// SelectAudioSource searches this list in order and uses the first entry whose ChannelName
    /// matches, so any later entry for the same channel is ignored.
    /// </summary>
    public List<AudioSourceBinding> AudioSourcesToChannelsBinding;
    public AudioSource MainMusicAudioSource;
    /// <summary>
    /// These prefabs are only used for looped bundles; the timescale dependent one needs a
    /// Chronos.Timeline component, whose clock InstantiateNewAudioSource reads.
    /// </summary>
    public AudioSource DynamicTimescaleIndependentAudioSourcePrefab;
    public AudioSource DynamicTimescaleDependentAudioSourcePrefab;

    [Header("Audio Mixer Snapshots")]
    [SerializeField]
    public const float DefaultSnapshotTransitionTime = 2.0f;

    /// <summary>
    /// Only sources made by InstantiateNewAudioSource are added here; the fixed channel sources
    /// from the bindings never are, which is how DestroyDynamicAudioSource tells the two apart.
    /// </summary>
    List<AudioSource> DynamicAudioSources = new List<AudioSource>();

    public override void Start()
    {
        base.Start();

        if (Instance != null)
        {
            Debug.LogError("Multiple instances of AudioSystem!");
        }
        Instance = this;

        MainMusicAudioSource.Play();
    }

    #region Event subscribing
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<CutsceneStartsEvent>(OnCutsceneStarts);
    }

    /// <summary>
    /// The two handlers swap subscriptions, so music stops on a cutscene start and resumes on its
    /// end. A second start event during a cutscene is not heard, and an end event with no start
    /// before it is ignored.
    /// </summary>
    private void OnCutsceneStarts(EventContextBase context)
    {
        MainMusicAudioSource.Stop();

        Subscribe<CutsceneEndsEvent>(OnCutsceneEnds);
        Unsubscribe<CutsceneStartsEvent>(OnCutsceneStarts);
    }

    private void OnCutsceneEnds(EventContextBase context)
    {
        MainMusicAudioSource.Play();

        Subscribe<CutsceneStartsEvent>(OnCutsceneStarts);
        Unsubscribe<CutsceneEndsEvent>(OnCutsceneEnds);
    }
    #endregion

    /// <summary>
    /// Returns the chosen source at once, before any delay has passed, so the caller can keep it to
    /// stop or destroy later. Returns null for a bundle with no clips, or when the channel has no
    /// fixed source for the requested timescale mode.
    /// </summary>
    public AudioSource PlaySoundBundle(SoundBundle soundBundle)
    {
        Log($"Received: {soundBundle.BundleName}, " +
            $"Channel: {soundBundle.Channel}, " +
            $"{soundBundle.SoundsToPlay.Length} sounds, " +
            $"PlayMode: {soundBundle.PlayMode}, " +
            $"Delay: {soundBundle.Delay}, " +
            $"Volume: {soundBundle.Volume}, " +
            $"TimescaleIndependent: {soundBundle.TimescaleIndependent}");

        if (soundBundle.SoundsToPlay.Length < 1)
        {
            Log($"({soundBundle.BundleName}) [PlaySoundBundle] No sounds to play in this SoundBundle!");
            return null;
        }

        AudioSource selectedAudioSource = SelectAudioSource(
            soundBundle.Channel,
            soundBundle.TimescaleIndependent,
            soundBundle.Loop,
            soundBundle.BundleName
        );

        // A PlayMode other than these two cases starts no coroutine, but the selected source is
        // still returned.
        switch (soundBundle.PlayMode)
        {
            case SoundBundle.PlayModes.PlayAllAtOnce:

                // All clips share one source and one delay, so they start together. With
                // PlayAsClip only one can hold the source: under DiscardThisClip any clip that
                // finds the source already playing is dropped, and under InterruptCurrentClip each
                // one replaces the clip before it.
                foreach (AudioClip sound in soundBundle.SoundsToPlay)
                {
                    StartCoroutine(PlaySound(selectedAudioSource,
                    sound,
                    soundBundle.Delay,
                    soundBundle.Volume,
                    soundBundle.PlayAsClip,
                    soundBundle.ClipPlayMode,
                    soundBundle.TimescaleIndependent,
                    soundBundle.BundleName));
                }

                break;
            case SoundBundle.PlayModes.PlayRandomOne:
                // Random.Range with int arguments excludes the upper bound, so for three clips the
                // index is 0, 1 or 2.
                StartCoroutine(PlaySound(selectedAudioSource,
                    soundBundle.SoundsToPlay[Random.Range(0, soundBundle.SoundsToPlay.Length)],
                    soundBundle.Delay,
                    soundBundle.Volume,
                    soundBundle.PlayAsClip,
                    soundBundle.ClipPlayMode,
                    soundBundle.TimescaleIndependent,
                    soundBundle.BundleName));

                break;
        }

        return selectedAudioSource;
    }

    /// <summary>
    /// Stopping leaves the source in place; a looped dynamic source should go to
    /// DestroyDynamicAudioSource, which also removes it from the tracking list and destroys its
    /// GameObject.
    /// </summary>
    public void StopClip(AudioSource audioSourceToStop)
    {
        if (audioSourceToStop != null)
        {
            audioSourceToStop.Stop();
        }
    }

    public void DestroyDynamicAudioSource(AudioSource dynamicAudioSource)
    {
        if (dynamicAudioSource != null)
        {
            // Sources not in the list, such as the fixed channel sources from the bindings, are
            // neither stopped nor destroyed here.
            if (DynamicAudioSources.Contains(dynamicAudioSource))
            {
                dynamicAudioSource.Stop();
                DynamicAudioSources.Remove(dynamicAudioSource);
                Destroy(dynamicAudioSource.gameObject);
            }
        }
    }

    /// <summary>
    /// This destroys the GameObjects and empties the list.
    /// </summary>
    public void DestroyAllDynamicAudioSources()
    {
        foreach (AudioSource dynamicAudioSource in DynamicAudioSources)
        {
            // Entries whose GameObject was already destroyed elsewhere compare equal to null in
            // Unity and are skipped; the list is cleared afterwards either way.
            if (dynamicAudioSource != null)
            {
                Destroy(dynamicAudioSource.gameObject);
            }
        }
        DynamicAudioSources.Clear();
    }

    /// <summary>
    /// The snapshot's mixer settings blend in over transitionTime seconds, two by default; a null
    /// snapshot is only logged.
    /// </summary>
    public void ChangeAudioMixerSnapshot(AudioMixerSnapshot newSnapshot, float transitionTime = DefaultSnapshotTransitionTime)
    {
        Log("Changing snapshot to " + newSnapshot);

        if (newSnapshot != null)
        {
            newSnapshot.TransitionTo(transitionTime);
        }
        else
        {
            Log("Snapshot is null!");
        }
    }

    #region Private methods

    /// <summary>
    /// Runs as a coroutine started by PlaySoundBundle. After the delay it checks the source again,
    /// because a dynamic source can be destroyed while the coroutine waits, and in that case
    /// nothing plays. A one-shot layers over whatever the source is already playing. Clip mode
    /// replaces the source's clip instead, so it can collide with a clip that is already playing,
    /// and clipPlayMode decides which of the two wins.
    /// </summary>
    IEnumerator PlaySound(AudioSource audioSource,
        AudioClip soundToPlay,
        float delay = 0f,
        float soundVolume = 1f,
        bool playAsAClip = false,
        SoundBundle.ClipPlayModes clipPlayMode = SoundBundle.ClipPlayModes.DiscardThisClip,
        bool timelineIndependent = false,
        string bundleName = "")
    {
        if (soundToPlay != null)
        {
            // Two different delays as Timeline.WaitForSeconds is affected by the timescale.
            if (timelineIndependent)
            {
                yield return new WaitForSeconds(delay);
            }
            else
            {
                yield return Timeline.WaitForSeconds(delay);
            }
            if (audioSource == null)
            {
                yield break;
            }
            else
            {

                if (!playAsAClip)
                {
                    Log($"({bundleName}) Playing sound as OneShotAudio");
                    audioSource.PlayOneShot(soundToPlay, soundVolume);
                }
                else
                {
                    Log($"({bundleName}) Playing sound as Clip");
                    if (audioSource.isPlaying)
                    {
                        switch (clipPlayMode)
                        {
                            case SoundBundle.ClipPlayModes.DiscardThisClip:

                                Log($"({bundleName}) The sound should be played as Clip, but another clip is already playing.");
                                Log($"({bundleName}) Discarding the new clip, keeping the old one.");
                                yield break;

                            case SoundBundle.ClipPlayModes.InterruptCurrentClip:

                                Log($"({bundleName}) Discarding the current clip, playing the new one.");

                                // Leaving the switch falls through to the assignment below, which
                                // replaces the playing clip and starts the new one from its
                                // beginning.
                                break;
                        }
                    }
                    audioSource.clip = soundToPlay;
                    // This volume is set on the source itself, so it stays after the clip ends and
                    // also scales later one-shots played on the same source.
                    audioSource.volume = soundVolume;
                    audioSource.Play();
                }
            }
        }
        else
        {
            Log($"({bundleName}) Sound to play is null - which might or might not be incorrect.");
        }
        yield return null;
    }

    /// <summary>
    /// A looped request always gets a new dynamic source routed to the binding's mixer group. Any
    /// other request reuses the binding's fixed source for the chosen timescale mode, which can be
    /// null once an error has been logged.
    /// </summary>
    AudioSource SelectAudioSource(Channel channel, bool timescaleIndependent, bool loop, string bundleName)
    {
        // If no binding matches the channel, this default struct is used with all-null fields.
        // Non-loop requests then return null after logging, and the loop path creates a source
        // with no mixer group.
        AudioSourceBinding SelectedAudioBinding = new AudioSourceBinding();

        foreach (AudioSourceBinding currentBinding in AudioSourcesToChannelsBinding)
        {
            if (currentBinding.ChannelName == channel)
            {
                SelectedAudioBinding = currentBinding;
                break;
            }
        }

        if (loop)
        {
            return InstantiateNewAudioSource(timescaleIndependent, SelectedAudioBinding.ChannelMixerGroup, bundleName);
        }

        if (timescaleIndependent)
        {
            if (SelectedAudioBinding.TimescaleIndependentAudioSource == null)
            {
                LogError($"({bundleName}) Timescale independent Audio Source for channel " + channel + " does not exist! Please reference it via Inspector.");
            }
            return SelectedAudioBinding.TimescaleIndependentAudioSource;
        }
        else
        {
            if (SelectedAudioBinding.TimescaleDependentAudioSource == null)
            {
                LogError($"({bundleName}) Timescale dependent Audio Source for channel " + channel + " does not exist! Please reference it via Inspector.");
            }
            return SelectedAudioBinding.TimescaleDependentAudioSource;
        }
    }

    AudioSource InstantiateNewAudioSource(bool timescaleIndependent, AudioMixerGroup outputMixerGroup, string bundleName)
    {
        Log($"({bundleName}) Instantiating new dynamic audio source, " +
            $"timescaleIndependent: {timescaleIndependent}, " +
            $"outputMixerGroup: {(outputMixerGroup != null ? outputMixerGroup.name : "none")}");

        AudioSource audioSourceToInstantiate = timescaleIndependent ? DynamicTimescaleIndependentAudioSourcePrefab : DynamicTimescaleDependentAudioSourcePrefab;
        AudioSource instantiatedAudioSource = Instantiate(audioSourceToInstantiate, this.transform.position, this.transform.rotation);
        // Parenting keeps dynamic sources under the AudioSystem in the hierarchy, so destroying
        // the AudioSystem also destroys them.
        instantiatedAudioSource.transform.parent = this.transform;

        if (!timescaleIndependent)
        {
            // Components are cached before the clock is read, and the pitch is then set to the
            // clock's current time scale; for example, a clock at 0.5 makes the source start at
            // half pitch and speed.
            instantiatedAudioSource.GetComponent<Chronos.Timeline>().CacheComponents();
            instantiatedAudioSource.pitch = instantiatedAudioSource.GetComponent<Chronos.Timeline>().clock.timeScale;
        }

        // A null group, as when no binding matched the channel, sends the source straight to the
        // listener instead of through the mixer.
        instantiatedAudioSource.outputAudioMixerGroup = outputMixerGroup;

        DynamicAudioSources.Add(instantiatedAudioSource);

        return instantiatedAudioSource;
    }

    #endregion

    #region Sound Bundle classes etc.

    /// <summary>
    /// Compared against AudioSourceBinding.ChannelName to choose the sources and the mixer group
    /// for a bundle.
    /// </summary>
    [System.Serializable]
    public enum Channel
    {
        Music,
        Voiceover,
        NarratorFillIn,
        PlayerBody,
        PlayerShots,
        EnemyShots,
        EnemyVoices,
        Explosions,
        Environment,
        Wind
    }

    [System.Serializable]
    public class SoundBundle
    {
        [Tooltip("The sounds to play. Can be one or more sounds. If there are more sounds, select also the appropriate PlayMode below.")]
        public AudioClip[] SoundsToPlay;

        [Tooltip("Name of this bundle. Purely optional, just for debug purposes.")]
        public string BundleName = string.Empty;

        [Tooltip("The Audio Mixer channel into which this sound should be sent when playing.")]
        public Channel Channel;

        [Tooltip("After what delay [seconds] will the sound/s start playing? If there are multiple sounds, there will only be an initial delay, not a delay between all of the sounds.")]
        public float Delay;

        [Tooltip("Volume of the sound. Min = 0, Max = 1. This is for individual finetuning only. Remember that the general volume of the channel should be set in Audio Mixer instead.")]
        public float Volume = 1.0f;

        [Tooltip("What to do if multiple sounds are specified? If you want to specify just one sound, leave it at PlayAllAtOnce.")]
        public PlayModes PlayMode;

        [Tooltip("Will these sounds be dependent on timescale or not? When the time is slowed/paused, will it affect these sounds?")]
        public bool TimescaleIndependent;

        [Tooltip("Should these sounds be played as OneShotAudios (default) or as a Clip? Clips are played sequentially and can interrupt previous Clips or get discarded.")]
        public bool PlayAsClip;

        [Tooltip("In the event this sound is played as a Clip while another Clip is already playing, what should happen? The existing Clip can be abruptly interrupted or this Clip might be discarded.")]
        public ClipPlayModes ClipPlayMode;

        [Tooltip("Should this sound be looped? It is better to play looped sounds as Clips, if you want them to continue after respawn. Don't forget to stop the sound from the code at some point.")]
        public bool Loop;

        /// <summary>
        /// Chains to the full constructor with no clips. A bundle made this way uses the
        /// Environment channel, no delay, volume 1 and PlayAllAtOnce, plays timescale dependent
        /// one-shots and does not loop, while BundleName keeps its field initializer.
        /// </summary>
        public SoundBundle() : this(null)
        {
        }

        public SoundBundle(
            AudioClip[] soundsToPlay,
            Channel channel = Channel.Environment,
            float delay = 0f,
            float volume = 1f,
            PlayModes playMode = PlayModes.PlayAllAtOnce,
            bool timescaleIndependent = false,
            bool playAsClip = false,
            ClipPlayModes clipPlayMode = ClipPlayModes.DiscardThisClip,
            bool loop = false)
        {
            SoundsToPlay = soundsToPlay;
            Channel = channel;
            Delay = delay;
            Volume = volume;
            PlayMode = playMode;
            TimescaleIndependent = timescaleIndependent;
            PlayAsClip = playAsClip;
            ClipPlayMode = clipPlayMode;
            Loop = loop;
        }

        /// <summary>
        /// Adds up the lengths of all clips, so clips of 1.5 and 2 seconds give 3.5; Delay is not
        /// included.
        /// </summary>
        public float Duration
        {
            get
            {
                float LongestSound = 0f;
                for (int i = 0; i < SoundsToPlay.Length; i++)
                {
                    LongestSound += SoundsToPlay[i].length;
                }

                return LongestSound;
            }
        }

        public enum ClipPlayModes
        {
            DiscardThisClip,
            InterruptCurrentClip
        }

        public enum PlayModes
        {
            PlayAllAtOnce,
            NotImplemented_PlayAllSerially,
            PlayRandomOne
        }
    }

    /// <summary>
    /// Meant as one entry per channel. ChannelMixerGroup is only applied to looped dynamic sources,
    /// while the two fixed sources play through whatever output they were given.
    /// </summary>
    [System.Serializable]
    public struct AudioSourceBinding
    {
        public Channel ChannelName;

        public AudioMixerGroup ChannelMixerGroup;

        public AudioSource TimescaleIndependentAudioSource;
        public AudioSource TimescaleDependentAudioSource;
    }

    #endregion
}
