using UnityEngine;

/// <summary>
/// Event context used to request a spesific profile from the profilemanager.
/// </summary>
public class RequestProfileEventContext : EventContextBase
{
    public RequestProfileEventContext(MyBehaviour source,int index=-1) : base(source)
    {
        // -1 is the default when no index is given; a responder fills Profile.
        ProfileIndex = index;
    }

    public int ProfileIndex;
    public PlayerProfileScript Profile;
}
