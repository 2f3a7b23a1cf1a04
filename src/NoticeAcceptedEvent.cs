using UnityEngine;

/// <summary>
/// Event raised when the player has accepted  a contract from the notice board.
/// </summary>
public class NoticeAcceptedEvent : EventBase
{
}

public class NoticeAcceptedEventContext : EventContextBase
{
    /// <summary>
    /// Chapter and stage together identify the accepted level.
    /// </summary>
    public NoticeAcceptedEventContext(MyBehaviour source, int chapter, int stage) : base(source)
    {
        CurrentChapter = chapter;
        ChapterStage = stage;
    }

    //The chapter of the accepted level
    public int CurrentChapter;

    /// <summary>
    /// Stage within CurrentChapter.
    /// </summary>
    public int ChapterStage;

}
