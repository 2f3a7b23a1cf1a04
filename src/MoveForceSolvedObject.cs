/*
 * Moves the object itself by integrating the ForceSolver's velocity and angular velocity in
 * FixedUpdate, rather than through a rigidbody. When the solver reports custom contacts, the
 * object is also pushed a fraction of the way out of each distinct touching collider. Start must
 * run first, since it caches the solver and collider and applies the launch force.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveForceSolvedObject : MyBehaviour {
	public Vector2 InitialVelocity;
	private ForceSolver Solver;
	private BoxCollider2D Col;
	private List<Collider2D> Overlaps;
	private int OverlapCount;
	public float OverlapPercent = 0.2f;

	public override void Start() {
		Solver = GetComponent<ForceSolver>();
		Col = GetComponent<BoxCollider2D>();
		OverlapCount = 0;
		Overlaps = new List<Collider2D>();
		// Scaled so that force × 0.02 / Mass equals InitialVelocity.
		Solver.AddForce ( InitialVelocity * Solver.Mass / 0.02f, ForceSolver.ForceTypes.Continuous );
	}

	public override void FixedUpdate () {
		// Steps whose Timeline.fixedDeltaTime is below 0.02 do not move the object.
		if (Timeline.fixedDeltaTime < 0.02f) {
			return;
		}
		// Euler angles are in degrees, so AngularVelocity is applied as degrees per second.
		transform.rotation = Quaternion.Euler (0f, 0f, transform.rotation.eulerAngles.z + Solver.AngularVelocity * Timeline.fixedDeltaTime);
		Vector2 dif = Solver.Velocity * Timeline.fixedDeltaTime;
		transform.position = (Vector3)( (Vector2)transform.position + dif);

		if( Solver.UseCustomContacts && Solver.HitCount > 0 ) {
			// Overlaps lists the colliders already handled in this step, so a collider reported
			// twice is pushed only once.
			Overlaps.Clear ();
			for (int i = 0; i < Solver.HitCount; i++) {
				if (Overlaps.Contains (Solver.Contacts [i].collider)) {
					continue;
				}

				if (Solver.Contacts[i].collider == null) {
					continue;
				}

				var distanceInfo = Physics2D.Distance ((Collider2D)Col, Solver.Contacts [i].collider);
				float distance = Mathf.Abs ( distanceInfo.distance );
				// Example: distance −0.11 with OverlapPercent 0.2 gives (0.11 − 0.01) × 0.2 = 0.02
				// along the contact normal; gaps of 0.01 or less give no push.
				var offset = Mathf.Max( ( distance - 0.01f ), 0f ) * OverlapPercent * Solver.Contacts[i].normal.normalized;
				transform.position = transform.position + (Vector3)offset;
				Overlaps.Add (Solver.Contacts [i].collider);
			}
		}
	}
}
