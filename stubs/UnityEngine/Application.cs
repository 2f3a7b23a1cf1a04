// Stand-in for Unity's UnityEngine.Application, Screen and Cursor (not Unity): paths, Quit flag, a fixed 1920x1080 screen.
using System;
using System.IO;

namespace UnityEngine
{
    public enum CursorLockMode { Confined = 2 }
    public enum CursorMode { Auto = 0 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static bool s_quitRequested;
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        internal static void RaiseLog(string message, string stack, LogType type)
        {
            logMessageReceived?.Invoke(message, stack, type);
            logMessageReceivedThreaded?.Invoke(message, stack, type);
        }

        // GAME_DATA_PATH points it elsewhere (tests use a temporary folder).
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                {
                    string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(baseDir)) baseDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    p = Path.Combine(baseDir, companyName, productName);
                }
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static string productName => "Game";
        public static string companyName => "Game";
        public static void Quit() => Quit(0);
        /// <summary>
        /// Nothing exits here and exitCode is ignored: the first call only logs and raises
        /// quitting, and later calls do nothing, where Unity ends the player with that code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (s_quitRequested) return;
            s_quitRequested = true;
            Debug.Log("Application.Quit");
            try { quitting?.Invoke(); } catch (Exception e) { Engine.ReportException(e); }
        }
    }

    public static class Screen
    {
        static Resolution s_current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static int width => s_current.width;
        public static int height => s_current.height;
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// Does nothing in this stub; Unity sets the cursor image and hotspot.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
