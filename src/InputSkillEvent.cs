/// <summary>
/// Adds nothing to EventBase; the explicit constructor is empty.
/// </summary>
public class InputSkillEvent : EventBase {
    public InputSkillEvent() {
    }
}
