/// <summary>
/// Carries only the destination floor number, copied from destFloor.
/// </summary>
public class CallElevatorEventContext : EventContextBase {
    public CallElevatorEventContext(MyBehaviour source, int destFloor) : base(source) {
        DestinationFloor = destFloor;
    }

    public int DestinationFloor;
}
