// Stand-in for Unity's Light, TextMesh, GUIStyle, Graphics, Display and Resolution (not Unity): values are kept, nothing is drawn; Graphics calls do nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    // Lets a built-in component notice, from its EngineUpdate, that it has just been enabled or activated (no update ran
    // last frame). Kept outside the component so that a clone (Instantiate) starts fresh.
    internal static class EnableWatch
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Component, int[]> s_last = new System.Runtime.CompilerServices.ConditionalWeakTable<Component, int[]>();
        public static bool JustEnabled(Component c, out bool first)
        {
            int f = Time.frameCount;
            first = !s_last.TryGetValue(c, out var last);
            if (first) { last = new int[1]; s_last.Add(c, last); }
            bool j = first || f > last[0] + 1;
            last[0] = f;
            return j;
        }
    }
}
