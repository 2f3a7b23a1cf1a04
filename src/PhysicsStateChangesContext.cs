/*
 * Snapshots a physics transition. It carries the current and previous
 * PhysicsSensors.VerticalStates, the rigidbody velocity, a contact point, a tag string and a
 * PureFlight flag.
 */
using UnityEngine;

public class PhysicsStateChangesContext : EventContextBase {
    /// <summary>
    /// Every member is set here; pureFly defaults to false, so callers that omit it report
    /// PureFlight false.
    /// </summary>
    public PhysicsStateChangesContext(MyBehaviour eventSource, PhysicsSensors.VerticalStates currentVerticalState, PhysicsSensors.VerticalStates previousVerticalState, Vector2 rigidbodyVelocity, Vector2 contact, string tag, bool pureFly = false) : base(eventSource) {
        CurrentVerticalState = currentVerticalState;
        PreviousVerticalState = previousVerticalState;
        RigidbodyVelocity = rigidbodyVelocity;
        ContactPoint = contact;
        Tag = tag;
        PureFlight = pureFly;
    }

    public bool PureFlight;
    public Vector2 ContactPoint;
    public string Tag;

    #region Getters/Setters
    public PhysicsSensors.VerticalStates CurrentVerticalState { get; set; }
    public PhysicsSensors.VerticalStates PreviousVerticalState { get; set; }
    public Vector2 RigidbodyVelocity { get; set; }
    #endregion
}
