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

        public static bool GetKeyDown(KeyCode key) => StandInInput.GetDown(Key(key));
        /// <summary>
        /// Unity throws an ArgumentException for an unknown key name; here a name that Key cannot
        /// map is passed on to StandInInput unchanged rather than rejected.
        /// </summary>
        public static bool GetKeyDown(string name) => StandInInput.GetDown(Key(name));
        public static bool GetMouseButton(int button) => StandInInput.GetHeld("Mouse" + button);
        public static bool GetMouseButtonDown(int button) => StandInInput.GetDown("Mouse" + button);
        public static bool GetMouseButtonUp(int button) => StandInInput.GetUp("Mouse" + button);

        public static Vector3 mousePosition => StandInInput.mousePosition;
    }
}
