/*
 * Carries one Vector2 velocity, stored as the constructor receives it.
 */
using UnityEngine;

public class VelocityEventContext : EventContextBase {
    public VelocityEventContext(MyBehaviour source, Vector2 velocity) : base(source) {
        Velocity = velocity;
    }

    #region Getters/Setters
    public Vector2 Velocity;
    #endregion
}
