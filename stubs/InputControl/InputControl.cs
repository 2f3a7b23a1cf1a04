// Stand-in for the "Input Control" asset's InputControl, KeyMapping and inputs (not that asset): named bindings read from UnityEngine.StandInInput.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum JoystickAxis
{
    Axis1Negative,
    Axis1Positive,
    Axis2Negative,
    Axis2Positive,
    Axis3Negative,
    Axis3Positive,
    Axis4Negative,
    Axis4Positive,
    Axis5Negative,
    Axis5Positive,
    Axis6Negative,
    Axis6Positive,
    Axis7Negative,
    Axis7Positive,
    Axis9Positive = 17,
    Axis10Positive = 19,
}

public enum JoystickButton
{
    Button1 = 1, Button2, Button3, Button4, Button5, Button6, Button7, Button8, Button9, Button10,
    Button11, Button12, Button13, Button14, Button15, Button16, Button17, Button18, Button19, Button20,
}

public enum MouseAxis { WheelUp, WheelDown }

public enum MouseButton { Left, Right }

// One physical input. Its device name ("Space", "Mouse0", "WheelUp", "JoystickButton1", "JoystickAxis4+") is what
// the host presses on StandInInput.
public abstract class CustomInput
{
    internal abstract string DeviceName { get; }
    internal virtual float Value => StandInInput.GetHeld(DeviceName) ? 1f : 0f;
    internal bool Down => StandInInput.GetDown(DeviceName);
    internal bool Up => StandInInput.GetUp(DeviceName);

    public static implicit operator CustomInput(KeyCode key) => key == KeyCode.None ? null : new KeyboardInput(key);
    public static implicit operator CustomInput(MouseButton button) => new MouseInput(button);
    public static implicit operator CustomInput(MouseAxis axis) => new MouseInput(axis);
}

public class KeyboardInput : CustomInput
{
    public readonly KeyCode key;
    public KeyboardInput(KeyCode key) { this.key = key; }
    internal override string DeviceName => key.ToString();
}

public class MouseInput : CustomInput
{
    readonly string name;
    readonly int wheel;
    public MouseInput(MouseButton button) { name = button == MouseButton.Left ? "Mouse0" : "Mouse1"; }
    public MouseInput(MouseAxis axis) { name = axis.ToString(); wheel = axis == MouseAxis.WheelUp ? 1 : -1; }
    internal override string DeviceName => name;

    internal override float Value
    {
        get
        {
            float v = base.Value;
            if (wheel != 0) v = Mathf.Max(v, Mathf.Clamp01(wheel * StandInInput.mouseScrollDelta.y));
            return v;
        }
    }
}

public class JoystickInput : CustomInput
{
    readonly string name;
    readonly string axisName;
    readonly int direction;

    // `target` is the game's own Joystick enum (AllJoysticks = 0, JoystickN = N), declared in src, so it is taken as an Enum.
    public JoystickInput(JoystickAxis axis, Enum target = null)
    {
        int n = (int)axis / 2 + 1;
        direction = (int)axis % 2 == 1 ? 1 : -1;
        axisName = Prefix(target) + "Axis" + n;
        name = axisName + (direction > 0 ? "+" : "-");
    }

    public JoystickInput(JoystickButton button, Enum target = null)
    {
        name = Prefix(target) + "Button" + (int)button;
    }

    static string Prefix(Enum target)
    {
        int n = target == null ? 0 : Convert.ToInt32(target);
        return n == 0 ? "Joystick" : "Joystick" + n;
    }

    internal override string DeviceName => name;

    internal override float Value
    {
        get
        {
            float v = base.Value;
            if (axisName != null) v = Mathf.Max(v, Mathf.Clamp01(direction * StandInInput.GetAxis(axisName)));
            return v;
        }
    }
}

public class KeyMapping
{
    public readonly string name;
    public CustomInput primaryInput, secondaryInput, thirdInput;

    public KeyMapping(string name, CustomInput primary = null, CustomInput secondary = null, CustomInput third = null)
    {
        this.name = name;
        primaryInput = primary; secondaryInput = secondary; thirdInput = third;
    }

    IEnumerable<CustomInput> Inputs
    {
        get
        {
            if (primaryInput != null) yield return primaryInput;
            if (secondaryInput != null) yield return secondaryInput;
            if (thirdInput != null) yield return thirdInput;
        }
    }

    // A binding is pressed when its own name or any of its inputs is pressed on the device.
    internal float Value
    {
        get
        {
            float v = StandInInput.GetHeld(name) ? 1f : 0f;
            foreach (CustomInput i in Inputs) v = Mathf.Max(v, i.Value);
            return v;
        }
    }
    internal bool Held => Value >= 0.5f;
    internal bool Down { get { if (StandInInput.GetDown(name)) return true; foreach (CustomInput i in Inputs) if (i.Down) return true; return false; } }
    internal bool Up { get { if (StandInInput.GetUp(name)) return true; foreach (CustomInput i in Inputs) if (i.Up) return true; return false; } }
}

public static class InputControl
{
    // Keys are case sensitive, axes are not.
    static readonly Dictionary<string, KeyMapping> keys = new Dictionary<string, KeyMapping>(StringComparer.Ordinal);
    static readonly Dictionary<string, KeyValuePair<string, string>> axes = new Dictionary<string, KeyValuePair<string, string>>(StringComparer.OrdinalIgnoreCase);

    public static Vector3 mousePosition => StandInInput.mousePosition;

    // Setting a name again replaces its earlier binding.
    public static KeyMapping setKey(string name, CustomInput primary, CustomInput secondary = null, CustomInput third = null)
    {
        var mapping = new KeyMapping(name, primary, secondary, third);
        keys[name] = mapping;
        return mapping;
    }

    public static void setAxis(string name, string negativeKey, string positiveKey)
    {
        axes[name] = new KeyValuePair<string, string>(negativeKey, positiveKey);
    }

    // An axis is its positive key's value minus its negative key's, unless the host sets the axis itself;
    // a key name gives its own value; any other name reads the device axis of that name ("Mouse X").
    public static float GetAxis(string name)
    {
        if (axes.TryGetValue(name, out var pair))
        {
            float direct = StandInInput.GetAxis(name);
            if (direct != 0f) return Mathf.Clamp(direct, -1f, 1f);
            return KeyValue(pair.Value) - KeyValue(pair.Key);
        }
        if (keys.TryGetValue(name, out KeyMapping mapping)) return mapping.Value;
        return StandInInput.GetAxis(name);
    }

    static float KeyValue(string key) => keys.TryGetValue(key, out KeyMapping m) ? m.Value : (StandInInput.GetHeld(key) ? 1f : 0f);

    // Names with no binding read the device key of that name.
    public static bool GetButton(string name) => keys.TryGetValue(name, out KeyMapping m) ? m.Held : StandInInput.GetHeld(name);
    public static bool GetButtonDown(string name) => keys.TryGetValue(name, out KeyMapping m) ? m.Down : StandInInput.GetDown(name);
    public static bool GetButtonUp(string name) => keys.TryGetValue(name, out KeyMapping m) ? m.Up : StandInInput.GetUp(name);
    public static bool GetKeyDown(string name) => keys.ContainsKey(name) ? GetButtonDown(name) : StandInInput.GetDown(Input.Key(name));

    public static bool GetMouseButton(MouseButton button) => StandInInput.GetHeld(button == MouseButton.Left ? "Mouse0" : "Mouse1");

    // The input device stand-in has no joysticks.
    public static string[] GetJoystickNames() => new string[0];
}
