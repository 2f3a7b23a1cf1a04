/*
 * Records the vertical physics state carried by PhysicsStateChangesEvent. Each pausable fixed
 * step, it logs a message and returns when no movement controller is assigned; otherwise it reads
 * the absolute horizontal velocity.
 */
using UnityEngine;

public class StopEmittingParticlesWhenNotMoving : MyBehaviour {
    public PlayerControllerMovement controller;

    PhysicsSensors.VerticalStates CurrentVerticalState;

    public override void Awake() {
        base.Awake();

        this.Subscribe<PhysicsStateChangesEvent>(OnPhysicsStateChanges, false);
    }

    public override void PausableFixedUpdate() {
        if (controller == null) {
            Log("Missing movement controller.");
            return;
        }

        float velocity_magnitude = Mathf.Abs(controller.Velocity.x);
    }

    private void OnPhysicsStateChanges(EventContextBase context) {
        // A direct cast, so any other context type throws InvalidCastException.
        PhysicsStateChangesContext castedContext = (PhysicsStateChangesContext)context;

        this.CurrentVerticalState = castedContext.CurrentVerticalState;
    }
}
