// Stand-in for Unity's Texture, Texture2D, RenderTexture and the old MovieTexture (not Unity): sizes and settings are kept, nothing is drawn; a MovieTexture plays for its duration in unscaled time.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_width = width; m_height = height; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { m_width = width; m_height = height; this.depth = depth; }
        public int depth { get; set; }
    }

    public class MovieTexture : Texture
    {
        float m_start = -1f, m_pausedAt;
        bool m_paused;

        public MovieTexture() { }
        public float duration { get; set; }
        public bool loop { get; set; }

        float Elapsed => m_paused ? m_pausedAt : Time.unscaledTime - m_start;
        public bool isPlaying => m_start >= 0f && !m_paused && (loop || Elapsed < duration);

        public void Play()
        {
            if (m_paused) { m_start = Time.unscaledTime - m_pausedAt; m_paused = false; return; }
            if (!isPlaying) m_start = Time.unscaledTime;
        }
        public void Pause() { if (isPlaying) { m_pausedAt = Elapsed; m_paused = true; } }
        public void Stop() { m_start = -1f; m_paused = false; }
    }
}
