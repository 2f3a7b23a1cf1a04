// Stand-in for Unity's Texture, Texture2D, RenderTexture and the old MovieTexture (not Unity): sizes and settings are kept, nothing is drawn; a MovieTexture plays for its duration in unscaled time.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        protected int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_width = width; m_height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }
        public TextureFormat format { get; } = TextureFormat.RGBA32;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { m_width = width; m_height = height; this.depth = depth; }
        public int depth { get; set; }
        public bool Create() { return true; }
        public void Release() { }
        public bool IsCreated() => true;
    }

    public class MovieTexture : Texture
    {
        float m_start = -1f, m_pausedAt;
        bool m_paused;

        public MovieTexture() { }
        // Stand-in constructor for the host/tests (movies are assets in Unity).
        public MovieTexture(string name, float duration) { this.name = name; this.duration = duration; }
        public float duration { get; set; }
        public bool loop { get; set; }
        public AudioClip audioClip { get; set; }

        float Elapsed => m_paused ? m_pausedAt : Time.unscaledTime - m_start;
        public bool isPlaying => m_start >= 0f && !m_paused && (loop || Elapsed < duration);
        public bool isReadyToPlay => true;

        public void Play()
        {
            if (m_paused) { m_start = Time.unscaledTime - m_pausedAt; m_paused = false; return; }
            if (!isPlaying) m_start = Time.unscaledTime;
        }
        public void Pause() { if (isPlaying) { m_pausedAt = Elapsed; m_paused = true; } }
        public void Stop() { m_start = -1f; m_paused = false; }
    }
}
