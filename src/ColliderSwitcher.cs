/*
 * Swaps between a standing and a crouching 2D collider as the player's state changes, enabling
 * only one of them at a time; it starts in the standing setup.
 */
using UnityEngine;

public class ColliderSwitcher : MyBehaviour {

    public GameObject StandingCollider;
    public GameObject CrouchingCollider;

    public override void Start() {
        base.Start();

        StandingCollider.GetComponent<Collider2D>().enabled = true;
        CrouchingCollider.GetComponent<Collider2D>().enabled = false;
    }

    protected override void SubscribeForEvents() {
        base.SubscribeForEvents();

        Subscribe<PlayerStateChangesEvent>(OnStateChanges);
    }

    private void OnStateChanges(EventContextBase context) {
        PlayerStateChangesContext tmp = (PlayerStateChangesContext)context;
        // Only the first entry of each state array is checked.
        if(tmp.CurrentState[0] == PlayerStateSystemHub.StateNames.Crouch) {
            StandingCollider.GetComponent<Collider2D>().enabled = false;
            CrouchingCollider.GetComponent<Collider2D>().enabled = true;
        } else if(tmp.PreviousState[0] == PlayerStateSystemHub.StateNames.Crouch && tmp.CurrentState[0] != PlayerStateSystemHub.StateNames.TakingHit || (tmp.PreviousState[0] == PlayerStateSystemHub.StateNames.TakingHit && tmp.CurrentState[0] != PlayerStateSystemHub.StateNames.Crouch)) {
            StandingCollider.GetComponent<Collider2D>().enabled = true;
            CrouchingCollider.GetComponent<Collider2D>().enabled = false;
        }
    }

}
