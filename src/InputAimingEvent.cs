/// <summary>
/// Member-less EventBase subclass; nothing beyond the base type.
/// </summary>
public class InputAimingEvent : EventBase {
}
