/// <summary>
/// Carries one flag saying whether a controller is connected, settable after construction.
/// </summary>
public class InputControllerConnectionChangesContext : EventContextBase {
    public InputControllerConnectionChangesContext(MyBehaviour eventSource, bool isControllerConnected) : base(eventSource) {
        IsControllerConnected = isControllerConnected;
    }

    #region Getters/Setters
    public bool IsControllerConnected { get; set; }
    #endregion
}
