/*
 * Carries one Vector2 direction from the constructor, stored without normalising.
 */
using UnityEngine;

public class DirectionEventContext : EventContextBase {
    public DirectionEventContext(MyBehaviour source, Vector2 dir) : base(source) {
        Direction = dir;
    }

    public Vector2 Direction;
}
