/// <summary>
/// Member-less EventBase subclass with an empty public constructor.
/// </summary>
public class CallElevatorEvent : EventBase {
    public CallElevatorEvent() {
    }
}
