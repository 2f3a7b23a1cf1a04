public class PlayerDiesEventContext : EventContextBase {
    /// <summary>
    /// Records the health change that killed the player alongside the SmallDeath flag.
    /// </summary>
    public PlayerDiesEventContext(MyBehaviour source, int healthChange, bool smallDeath) : base(source) {
        SmallDeath = smallDeath;
        HealthChange = healthChange;
    }

    public bool SmallDeath;
    public int HealthChange;
}
