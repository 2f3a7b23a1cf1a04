using UnityEngine;

/// <summary>
/// Notification event, Receives as parameter the profile index of the MainMenu that is to be deleted.
/// </summary>
public class OnDeleteProfileEvent : EventBase { }

/// <summary>
/// EventContext implementation <see cref="OnDeleteProfileEvent"/>, holds which profile is to be selected.
/// </summary>
public class OnDeleteProfileEventContext : EventContextBase
{
    public readonly int ProfileID;

    /// <summary>
    /// Index of the profile slot to delete.
    /// </summary>
    public OnDeleteProfileEventContext(MyBehaviour eventSource, int profileID) : base(eventSource)
    {
        ProfileID = profileID;
    }
}
