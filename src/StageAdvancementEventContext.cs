/// <summary>
/// Carries one integer stage value taken from the constructor.
/// </summary>
public class StageAdvancementEventContext : EventContextBase {
    public StageAdvancementEventContext(MyBehaviour source, int stage) : base(source) {
        StageAdvance = stage;
    }

    public int StageAdvance;
}
