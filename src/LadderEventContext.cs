/// <summary>
/// Names the LadderSystemHub involved, stored as given to the constructor.
/// </summary>
public class LadderEventContext : EventContextBase {
    public LadderEventContext(MyBehaviour source, LadderSystemHub ladder) : base(source) {
        LadderUsed = ladder;
    }

    #region Getters/Setters
    public LadderSystemHub LadderUsed;
    #endregion
}
