// Stand-in for Unity's AudioSource, AudioClip, AudioListener and UnityEngine.Audio (AudioMixer, AudioMixerGroup, AudioMixerSnapshot) (not Unity): nothing is heard; a playing source reports isPlaying for its clip's length (by pitch), mixer values and the active snapshot are kept.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        // Stand-in convenience: a clip of the given length in seconds.
        public static AudioClip Create(string name, float lengthSeconds) => Create(name, (int)Math.Round(lengthSeconds * 44100), 1, 44100, false);
    }

    public class AudioSource : Behaviour
    {
        float m_time, m_oneShotLeft, m_delay;
        bool m_playing, m_paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => (m_playing && !m_paused) || m_oneShotLeft > 0f;

        public void Play() { m_delay = 0f; Begin(); }
        // Starts at `time` (0 after Stop or the clip's end; a source that was playing or paused starts over).
        void Begin()
        {
            if (clip == null) return;
            if (m_playing || m_time >= clip.length) m_time = 0f;
            m_playing = true; m_paused = false;
        }
        public void Stop() { m_playing = false; m_paused = false; m_time = 0f; m_oneShotLeft = 0f; m_delay = 0f; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            // volumeScale is ignored and nothing sounds; only isPlaying stays true for the clip's
            // length over the pitch, e.g. a 2 s clip at pitch 0.5 for 4 s, where Unity plays the
            // clip over anything already playing.
            m_oneShotLeft = Mathf.Max(m_oneShotLeft, clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (EnableWatch.JustEnabled(this, out _) && playOnAwake && clip != null) Play();
            float dt = Time.unscaledDeltaTime;
            if (m_oneShotLeft > 0f) m_oneShotLeft = Mathf.Max(0f, m_oneShotLeft - dt);
            if (!m_playing || m_paused) return;
            if (m_delay > 0f) { m_delay -= dt; return; }
            float len = clip != null ? clip.length : 0f;
            m_time += dt * Mathf.Abs(pitch);
            if (m_time >= len)
            {
                if (loop && len > 0f) m_time %= len;
                else { m_playing = false; m_time = 0f; }
            }
        }
    }

    public class AudioListener : Behaviour
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        internal readonly List<AudioMixerSnapshot> m_snapshots = new List<AudioMixerSnapshot>();
        internal readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

        public AudioMixer() { }
        // Stand-in: the snapshot last transitioned to (Unity has no getter for it).
        public AudioMixerSnapshot activeSnapshot { get; internal set; }

        /// <summary>
        /// Any name is stored and true is returned; Unity returns false when the mixer has no
        /// exposed parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { m_floats[name] = value; return true; }

        // Stand-in builders for the host/tests (mixers are assets in Unity).
        public AudioMixerSnapshot AddSnapshot(string name) { var s = new AudioMixerSnapshot(this, name); m_snapshots.Add(s); return s; }
        public AudioMixerGroup AddGroup(string name) { var g = new AudioMixerGroup(this, name); m_groups.Add(g); return g; }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup() { }
        public AudioMixerGroup(AudioMixer mixer, string name) { audioMixer = mixer; this.name = name; }
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixerSnapshot() { }
        public AudioMixerSnapshot(AudioMixer mixer, string name) { audioMixer = mixer; this.name = name; }
        public AudioMixer audioMixer { get; internal set; }
        /// <summary>
        /// timeToReach is ignored and the snapshot becomes active at once, where Unity blends to it
        /// over that many seconds.
        /// </summary>
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.activeSnapshot = this; }
    }
}
