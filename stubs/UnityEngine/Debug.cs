// Stand-in for Unity's UnityEngine.Debug and StackTraceUtility (not Unity): log lines go to the console and to Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        // Host/tests: set false to keep the console quiet (logMessageReceived still fires).
        public static bool WriteToConsole { get; set; } = true;

        internal static void Write(LogType type, string message, string stack)
        {
            if (WriteToConsole)
            {
                string prefix = type == LogType.Log ? "[Log] " : type == LogType.Warning ? "[Warning] " : type == LogType.Assert ? "[Assert] " : type == LogType.Exception ? "[Exception] " : "[Error] ";
                Console.Out.WriteLine(prefix + message);
                if (type == LogType.Exception && !string.IsNullOrEmpty(stack)) Console.Error.WriteLine(stack);
            }
            Application.RaiseLog(message, stack ?? "", type);
        }
        static string Str(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Write(LogType.Log, Str(message), null);
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message), null);
        public static void LogError(object message) => Write(LogType.Error, Str(message), null);
        /// <summary>
        /// The context argument is ignored here; in Unity it links the logged message to that
        /// object in the Editor's Console window.
        /// </summary>
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.GetType().Name + ": " + exception?.Message, exception?.ToString());
        /// <summary>
        /// Does nothing in this stub; in the Unity Editor, Debug.Break pauses play mode.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new StackTrace(1, true).ToString();
    }
}
