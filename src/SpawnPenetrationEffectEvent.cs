/*
 * Declares an empty event type and the context it carries for a penetration effect: the collider
 * and its tag, the hit point, the shot rotation, and whether it marks an entry or an exit,
 * defaulting to exit.
 */
using UnityEngine;

public class PenetrationEffectEventContext : EventContextBase
{
    public enum EffectType : int { Entry, Exit };

    public string ColliderTag;
    public Vector2 PenetrationPoint;
    public Quaternion ShotRotation;
    public EffectType Type;
    public Collider2D Collider;

    public PenetrationEffectEventContext(MyBehaviour source, Collider2D coll, Vector2 point, Quaternion shotRotation, EffectType type = EffectType.Exit) : base(source)
    {
        ColliderTag = coll.tag;
        Collider = coll;
        PenetrationPoint = point;
        ShotRotation = shotRotation;
        Type = type;
    }
}

public class SpawnPenetrationEffectEvent : EventBase
{
}
