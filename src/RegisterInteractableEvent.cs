/// <summary>
/// Adds nothing to EventBase; the explicit constructor is empty.
/// </summary>
public class RegisterInteractableEvent : EventBase {
    public RegisterInteractableEvent() {
    }
}
