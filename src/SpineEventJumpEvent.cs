/// <summary>
/// Adds nothing to EventBase; its empty constructor matches the default.
/// </summary>
public class SpineEventJumpEvent : EventBase {
    public SpineEventJumpEvent() {
    }
}
