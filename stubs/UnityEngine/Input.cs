// Stand-in for Unity's UnityEngine.Input (not Unity): reads the StandInInput device.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static string Key(KeyCode k) => k.ToString();
        // Unity's string key names ("space", "left shift", "up", "a", "[1]", "-", "[+]") to KeyCode names.
        internal static string Key(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            string n = name.Trim().ToLowerInvariant();
            switch (n)
            {
                case "up": return "UpArrow";
                case "down": return "DownArrow";
                case "left": return "LeftArrow";
                case "right": return "RightArrow";
                case "enter": return "KeypadEnter";
                case "esc": return "Escape";
                case "-": return "Minus";
                case "=": return "Equals";
                case "[+]": return "KeypadPlus";
                case "[-]": return "KeypadMinus";
            }
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return "Alpha" + n;
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return "Keypad" + n[1];
            if (n.StartsWith("mouse ")) return "Mouse" + n.Substring(6);
            string compact = n.Replace(" ", "");
            return Enum.TryParse(compact, true, out KeyCode k) ? k.ToString() : name;
        }

        public static bool GetKey(KeyCode key) => StandInInput.GetHeld(Key(key));
        public static bool GetKeyDown(KeyCode key) => StandInInput.GetDown(Key(key));
        public static bool GetKeyUp(KeyCode key) => StandInInput.GetUp(Key(key));
        public static bool GetKey(string name) => StandInInput.GetHeld(Key(name));
        public static bool GetKeyDown(string name) => StandInInput.GetDown(Key(name));
        public static bool GetKeyUp(string name) => StandInInput.GetUp(Key(name));
        public static bool GetButton(string buttonName) => StandInInput.GetHeld(buttonName);
        public static bool GetButtonDown(string buttonName) => StandInInput.GetDown(buttonName);
        public static bool GetButtonUp(string buttonName) => StandInInput.GetUp(buttonName);
        public static bool GetMouseButton(int button) => StandInInput.GetHeld("Mouse" + button);
        public static bool GetMouseButtonDown(int button) => StandInInput.GetDown("Mouse" + button);
        public static bool GetMouseButtonUp(int button) => StandInInput.GetUp("Mouse" + button);

        // A set axis wins; else Unity's default Horizontal/Vertical keys.
        public static float GetAxis(string axisName)
        {
            float v = StandInInput.GetAxis(axisName);
            if (v != 0f) return v;
            if (string.Equals(axisName, "Horizontal", StringComparison.OrdinalIgnoreCase))
                return (Held("RightArrow", "D") ? 1f : 0f) - (Held("LeftArrow", "A") ? 1f : 0f);
            if (string.Equals(axisName, "Vertical", StringComparison.OrdinalIgnoreCase))
                return (Held("UpArrow", "W") ? 1f : 0f) - (Held("DownArrow", "S") ? 1f : 0f);
            if (string.Equals(axisName, "Mouse ScrollWheel", StringComparison.OrdinalIgnoreCase)) return StandInInput.mouseScrollDelta.y;
            return 0f;
        }
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        static bool Held(string a, string b) => StandInInput.GetHeld(a) || StandInInput.GetHeld(b);

        public static Vector3 mousePosition => StandInInput.mousePosition;
        public static Vector2 mouseScrollDelta => StandInInput.mouseScrollDelta;
        public static bool mousePresent => true;
        public static bool anyKey => StandInInput.anyHeld;
        public static bool anyKeyDown => StandInInput.anyDown;
        public static string inputString => "";
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount => 0;
        public static string[] GetJoystickNames() => new string[0];
        public static void ResetInputAxes() => StandInInput.Reset();
    }
}
