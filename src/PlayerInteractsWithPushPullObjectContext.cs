using UnityEngine;

/// <summary>
/// Sent by a push/pull object when the player starts (IsEntering) or stops interacting with it; the source is the object's hub.
/// </summary>
public class PlayerInteractsWithPushPullObjectContext : EventContextBase
{
    public PlayerInteractsWithPushPullObjectContext(MyBehaviour source, bool isEntering, BoxCollider2D objectCollider) : base(source)
    {
        PushPullObject = source as PushPullBaseSystemHub;
        IsEntering = isEntering;
        ObjectCollider = objectCollider;
    }

    public PushPullBaseSystemHub PushPullObject;
    public bool IsEntering;
    public BoxCollider2D ObjectCollider;
}
