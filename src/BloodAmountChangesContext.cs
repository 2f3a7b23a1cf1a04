/// <summary>
/// Holds current and maximum blood plus the change, each settable after construction. For example,
/// (src, 30, 100, -10) stores those three numbers unchanged.
/// </summary>
public class BloodAmountChangesContext : EventContextBase {
    public BloodAmountChangesContext(MyBehaviour eventSource, int currentBlood, int maxBlood, int change) : base(eventSource) {
        CurrentBloodAmount = currentBlood;
        MaxBloodAmount = maxBlood;
        BloodAmountChange = change;
    }

    #region Getters/Setters
    public int CurrentBloodAmount { get; set; }
    public int MaxBloodAmount { get; set; }
    public int BloodAmountChange { get; set; }
    #endregion
}
