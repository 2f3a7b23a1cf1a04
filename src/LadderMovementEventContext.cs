/// <summary>
/// Reports a ladder movement state as an int, plus an OnGround flag. The one-argument constructor
/// leaves OnGround false.
/// </summary>
public class LadderMovementEventContext : EventContextBase {
    public LadderMovementEventContext(MyBehaviour source, int val) : base(source) {
        LadderMovementState = val;
    }

    public LadderMovementEventContext(MyBehaviour source, int val, bool ground) : base(source) {
        LadderMovementState = val;
        OnGround = ground;
    }

    #region Getters/Setters
    public int LadderMovementState;
    public bool OnGround;
    #endregion
}
