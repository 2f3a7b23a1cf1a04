/// <summary>
/// Adds no data or behaviour to EventBase; constructor is empty.
/// </summary>
public class InputControllerConnectionChangesEvent : EventBase {
    public InputControllerConnectionChangesEvent() {
    }
}
