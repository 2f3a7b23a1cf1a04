/// <summary>
/// Holds an InteractObjectControl slot that the constructor leaves null.
/// </summary>
public class InteractInfoEventContext : EventContextBase {
    public InteractInfoEventContext(MyBehaviour source) : base(source) {
    }

    public InteractObjectControl InteractedObject;
}
