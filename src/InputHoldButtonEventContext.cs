/// <summary>
/// Pairs a key name with an IsDown flag, both set by the constructor.
/// </summary>
public class InputHoldButtonEventContext : EventContextBase {
    public InputHoldButtonEventContext(MyBehaviour source, string key, bool isDown) : base(source) {
        IsDown = isDown;
        KeyName = key;
    }

    public bool IsDown;
    public string KeyName;
}
