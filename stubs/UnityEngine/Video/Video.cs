// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip and their enums) (not Unity): nothing is decoded or drawn; Prepare completes on the next frame, playing advances time and raises loopPointReached at the clip's end.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { AudioSource = 1, Direct = 2 }
    public enum VideoRenderMode { CameraFarPlane = 0, MaterialOverride = 3 }
    /// <summary>
    /// The unnamed default 0 is Unity's VideoClip source; the members below use the clip whenever
    /// source is not Url.
    /// </summary>
    public enum VideoSource { Url = 1 }

    public class VideoClip : Object
    {
        public VideoClip() { }
        // Stand-in constructor for the host/tests (clips are assets in Unity).
        public VideoClip(string name, double length, double frameRate = 30.0) { this.name = name; this.length = length; this.frameRate = frameRate; }
        public double length { get; set; }
        public double frameRate { get; set; } = 30.0;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted, started, loopPointReached;
        public event ErrorEventHandler errorReceived;

        VideoClip m_clip;
        string m_url = "";
        bool m_preparing, m_playing, m_paused, m_startedRaised;
        double m_time;
        readonly Dictionary<ushort, AudioSource> m_audioTargets = new Dictionary<ushort, AudioSource>();
        readonly HashSet<ushort> m_tracksOn = new HashSet<ushort>();

        public VideoClip clip { get => m_clip; set { if (m_clip != value) { Stop(); m_clip = value; } } }
        public VideoSource source { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public Camera targetCamera { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public ushort controlledAudioTrackCount { get; set; } = 1;
        /// <summary>
        /// One track whenever media is set; Unity reports the tracks the media actually has.
        /// </summary>
        public ushort audioTrackCount => (ushort)(HasMedia ? 1 : 0);

        public bool isPrepared { get; private set; }
        public bool isPlaying => m_playing && !m_paused;
        /// <summary>
        /// Url media always reports 0 here; Unity gives its length once prepared.
        /// </summary>
        public double length => source == VideoSource.Url ? 0.0 : m_clip?.length ?? 0.0;
        bool HasMedia => source == VideoSource.Url ? m_url.Length > 0 : m_clip != null;

        public void EnableAudioTrack(ushort trackIndex, bool enabled) { if (enabled) m_tracksOn.Add(trackIndex); else m_tracksOn.Remove(trackIndex); }
        /// <summary>
        /// Only recorded; no audio plays, where Unity sends the track to this AudioSource.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_audioTargets[trackIndex] = source;

        public void Prepare()
        {
            if (isPrepared || m_preparing) return;
            if (!HasMedia) { errorReceived?.Invoke(this, "VideoPlayer has no clip or url"); return; }
            m_preparing = true;
        }
        public void Play()
        {
            if (!HasMedia) { errorReceived?.Invoke(this, "VideoPlayer has no clip or url"); return; }
            m_paused = false;
            if (m_playing) return;
            m_playing = true; m_startedRaised = false;
            if (!isPrepared) Prepare();
        }
        public void Stop()
        {
            m_playing = m_paused = m_preparing = false;
            isPrepared = false;
            m_time = 0.0;
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (EnableWatch.JustEnabled(this, out _) && playOnAwake && HasMedia) Play();
            if (m_preparing)
            {
                // Prepared one frame after Prepare/Play.
                m_preparing = false; isPrepared = true;
                prepareCompleted?.Invoke(this);
                return;
            }
            if (!m_playing || m_paused || !isPrepared) return;
            if (!m_startedRaised) { m_startedRaised = true; started?.Invoke(this); return; }
            m_time += Time.unscaledDeltaTime * playbackSpeed;
            double len = length;
            if (m_time >= len)
            {
                if (isLooping && len > 0.0) m_time %= len;
                else { m_time = len; m_playing = false; }
                loopPointReached?.Invoke(this);
            }
        }
    }
}
