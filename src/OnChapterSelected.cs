using UnityEngine;

/// <summary>
/// Notification event, triggered after all the preconditions have been met and the selection of the given muse act is just about to be activated.
/// </summary>
public class OnChapterSelectedEvent : EventBase { }

/// <summary>
/// EventContext implementation <see cref="OnChapterSelectedEvent"/>, holds which Chapter is to be selected.
/// </summary>
public class OnChapterSelectedEventContext : EventContextBase
{
    public readonly int ProfileID;
    public readonly string ChapterTag;

    /// <summary>
    /// The profile ID and chapter tag together select the chapter to load.
    /// </summary>
    public OnChapterSelectedEventContext(MyBehaviour eventSource, int profileID, string chapterTag) : base(eventSource)
    {
        ProfileID = profileID;
        ChapterTag = chapterTag;
    }
}
