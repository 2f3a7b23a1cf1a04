// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip and their enums) (not Unity): nothing is decoded or drawn; Prepare completes on the next frame, playing advances time and raises loopPointReached at the clip's end.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public class VideoClip : Object
    {
        public VideoClip() { }
        // Stand-in constructor for the host/tests (clips are assets in Unity).
        public VideoClip(string name, double length, double frameRate = 30.0) { this.name = name; this.length = length; this.frameRate = frameRate; }
        public double length { get; set; }
        public double frameRate { get; set; } = 30.0;
        public ulong frameCount => (ulong)(length * frameRate);
        public uint width { get; set; } = 1920;
        public uint height { get; set; } = 1080;
        public string originalPath { get; set; } = "";
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted, started, loopPointReached, seekCompleted;
        public event ErrorEventHandler errorReceived;

        VideoClip m_clip;
        string m_url = "";
        bool m_preparing, m_playAfterPrepare, m_playing, m_paused, m_startedRaised;
        double m_time;
        readonly Dictionary<ushort, AudioSource> m_audioTargets = new Dictionary<ushort, AudioSource>();
        readonly HashSet<ushort> m_tracksOn = new HashSet<ushort>();

        public VideoClip clip { get => m_clip; set { if (m_clip != value) { Stop(); m_clip = value; } } }
        public string url { get => m_url; set { if (m_url != value) { Stop(); m_url = value ?? ""; } } }
        public VideoSource source { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public Camera targetCamera { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public ushort controlledAudioTrackCount { get; set; } = 1;
        public ushort audioTrackCount => (ushort)(HasMedia ? 1 : 0);

        public bool isPrepared { get; private set; }
        public bool isPlaying => m_playing && !m_paused;
        public bool isPaused => m_paused;
        public double length => source == VideoSource.Url ? 0.0 : m_clip?.length ?? 0.0;
        public double frameRate => m_clip?.frameRate ?? 30.0;
        public ulong frameCount => (ulong)(length * frameRate);
        public double time { get => m_time; set { m_time = System.Math.Max(0.0, value); seekCompleted?.Invoke(this); } }
        public long frame { get => (long)(m_time * frameRate); set => time = value / frameRate; }
        bool HasMedia => source == VideoSource.Url ? m_url.Length > 0 : m_clip != null;

        public void EnableAudioTrack(ushort trackIndex, bool enabled) { if (enabled) m_tracksOn.Add(trackIndex); else m_tracksOn.Remove(trackIndex); }
        public bool IsAudioTrackEnabled(ushort trackIndex) => m_tracksOn.Contains(trackIndex);
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_audioTargets[trackIndex] = source;
        public AudioSource GetTargetAudioSource(ushort trackIndex) => m_audioTargets.TryGetValue(trackIndex, out var s) ? s : null;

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
        public void Pause() { if (m_playing) m_paused = true; else { Play(); m_paused = true; } }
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
