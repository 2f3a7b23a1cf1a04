// Stand-in for Unity's UnityEngine.Time (not Unity): a fixed 1/60 s frame scaled by timeScale, so runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;
        internal static float s_deltaTime, s_time, s_unscaledTime, s_fixedTime, s_levelLoadTime;
        internal static bool s_inFixedStep;
        static float s_timeScale = 1f, s_fixedDeltaTime = 0.02f;

        internal static void BeginFrame()
        {
            frameCount++;
            // Unlike in Unity, maximumDeltaTime does not cap this value.
            s_deltaTime = FrameLength * s_timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += FrameLength;
        }
        internal static void Reset()
        {
            frameCount = 0; s_deltaTime = s_time = s_unscaledTime = s_fixedTime = s_levelLoadTime = 0f;
            s_timeScale = 1f; s_fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f;
        }
        internal static void MarkLevelLoad() { s_levelLoadTime = s_time; }

        public static float deltaTime => s_inFixedStep ? s_fixedDeltaTime : s_deltaTime;
        public static float unscaledDeltaTime => s_inFixedStep ? s_fixedDeltaTime : FrameLength;
        public static float time => s_inFixedStep ? s_fixedTime : s_time;
        public static float unscaledTime => s_unscaledTime;
        public static float timeSinceLevelLoad => s_time - s_levelLoadTime;
        /// <summary>
        /// This advances by 1/60 s per frame, not by wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => s_unscaledTime;
        public static int frameCount { get; private set; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
    }
}
