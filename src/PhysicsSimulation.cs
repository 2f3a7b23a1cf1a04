/*
 * Applies ForceDircetion to PhysicsObject as a continuous force when AddForce is called, and does
 * nothing if no solver is assigned.
 */
using UnityEngine;

public class PhysicsSimulation : MonoBehaviour {
	public ForceSolver PhysicsObject;
	public Vector2 ForceDircetion;

	public void AddForce() {
		if (PhysicsObject != null) {
			PhysicsObject.AddForce (ForceDircetion, ForceSolver.ForceTypes.Continuous);
		}
	}
}
