/// <summary>
/// Member-less EventBase subclass with an empty public constructor.
/// </summary>
public class LevelLoadingCompleteEvent : EventBase {
    public LevelLoadingCompleteEvent() {
    }
}
