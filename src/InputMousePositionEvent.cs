/// <summary>
/// Declares no members, adding no data or behaviour to EventBase.
/// </summary>
public class InputMousePositionEvent : EventBase {
}
