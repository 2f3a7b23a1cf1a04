// Stand-in input device (not Unity): the host/tests name keys and buttons per frame; UnityEngine.Input and the input libraries' stand-ins read it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class StandInInput
    {
        static readonly StringComparer Cmp = StringComparer.OrdinalIgnoreCase;
        static readonly HashSet<string> s_held = new HashSet<string>(Cmp), s_down = new HashSet<string>(Cmp), s_up = new HashSet<string>(Cmp), s_pressOnly = new HashSet<string>(Cmp);
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>(Cmp);
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        // Down this frame, held this frame, up the next frame.
        public static void Press(string name) { if (s_held.Add(name)) s_down.Add(name); s_pressOnly.Add(name); }
        // Down this frame, held until Release.
        public static void Hold(string name) { if (s_held.Add(name)) s_down.Add(name); s_pressOnly.Remove(name); }
        // Up in the next frame.
        public static void Release(string name) { s_pressOnly.Remove(name); if (s_held.Remove(name)) s_up.Add(name); }
        public static void SetAxis(string name, float value) { if (value == 0f) s_axes.Remove(name); else s_axes[name] = value; }

        public static bool GetDown(string name) => name != null && s_down.Contains(name);
        public static bool GetHeld(string name) => name != null && s_held.Contains(name);
        public static bool GetUp(string name) => name != null && s_up.Contains(name);
        public static float GetAxis(string name) => name != null && s_axes.TryGetValue(name, out var v) ? v : 0f;

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            foreach (var n in s_pressOnly) if (s_held.Remove(n)) s_up.Add(n);
            s_pressOnly.Clear();
            mouseScrollDelta = default;
        }
        public static void Reset() { s_held.Clear(); s_down.Clear(); s_up.Clear(); s_pressOnly.Clear(); s_axes.Clear(); mousePosition = default; mouseScrollDelta = default; }
    }
}
