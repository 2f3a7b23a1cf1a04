/// <summary>
/// Carries an ammo count as a settable integer property, set from ammoAmount.
/// </summary>
public class PlayerPicksSecondaryAmmoContext : EventContextBase {
    public PlayerPicksSecondaryAmmoContext(MyBehaviour eventSource, int ammoAmount) : base(eventSource) {
        AmmoCount = ammoAmount;
    }

    #region Getters/Setters
    public int AmmoCount { get; set; }
    #endregion
}
