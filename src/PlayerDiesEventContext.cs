public class PlayerDiesEventContext : EventContextBase {
    /// <summary>
    /// Records the last HP value alongside the SmallDeath flag.
    /// </summary>
    public PlayerDiesEventContext(MyBehaviour source, int lastHP, bool smallDeath) : base(source) {
        SmallDeath = smallDeath;
        LastHP = lastHP;
    }

    public bool SmallDeath;
    public int LastHP;
}
