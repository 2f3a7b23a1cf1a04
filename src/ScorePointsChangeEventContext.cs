/// <summary>
/// Carries the current score in a public field set by the constructor.
/// </summary>
public class ScorePointsChangeEventContext : EventContextBase {
    public ScorePointsChangeEventContext(MyBehaviour eventSource, int currentScore) : base(eventSource) {
        this.currentScore = currentScore;
    }

    public int currentScore;
}
