/// <summary>
/// Wraps one input reading named by KeyName, with an optional float value. The two constructors
/// differ in whether they set KeyDown or IsControllerConnected.
/// </summary>
public class InputEventContext : EventContextBase {
    public InputEventContext(MyBehaviour eventSource, string keyName, float floatValue = 0, bool keyDown = false) : base(eventSource) {
        KeyName = keyName;
        FloatValue = floatValue;
        KeyDown = keyDown;
    }

    /// <summary>
    /// A bool third argument selects this overload, leaving KeyDown false. A two-argument call such
    /// as (src, "k") can only match the first overload.
    /// </summary>
    public InputEventContext(MyBehaviour eventSource, string keyName, bool controller, float floatValue = 0f) : base(eventSource) {
        KeyName = keyName;
        FloatValue = floatValue;
        IsControllerConnected = controller;
    }

    #region Getters/Setters
    public string KeyName { get; set; }
    public float FloatValue { get; set; }
    public bool IsControllerConnected { get; set; }
    #endregion

    public bool KeyDown;
}
