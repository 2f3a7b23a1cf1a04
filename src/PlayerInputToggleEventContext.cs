/// <summary>
/// Carries one ToggleOn flag set from the constructor argument.
/// </summary>
public class PlayerInputToggleEventContext : EventContextBase {
    public PlayerInputToggleEventContext(MyBehaviour source, bool on) : base(source) {
        ToggleOn = on;
    }

    public bool ToggleOn;
}
