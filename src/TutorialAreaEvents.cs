/// <summary>
/// Declares two member-less EventBase subclasses side by side in one file.
/// </summary>
public class PlayerEntersTutorialAreaEvent : EventBase {
}

public class PlayerExitsTutorialAreaEvent : EventBase {
}
