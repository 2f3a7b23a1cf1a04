/*
 * Aims and previews dynamite throws. CalculateAngle solves the two launch angles that reach Target
 * at speed ThrowForce under the ammo's gravity magnitude. RecalculateRange draws a reach curve
 * over 360 directions, and UpdateTargetingLine redraws the simulated path each frame while
 * ShowTargeting is on. ThrowDynamite fires the weapon at ThrowAngle with this component's
 * ThrowForce. Start copies the weapon's force first, so the two values match until ThrowForce is
 * changed.
 */
using System.Collections.Generic;
using UnityEngine;

public class DynamiteThrower : MonoBehaviour {
	public DynamiteWeaponBasic Weapon;
	public float ThrowAngle;
	public float[] Angles = new float[2];
	public LineRenderer TargetingLine;
	public LineRenderer RangeCurve;
	public bool ShowTargeting;
	public Vector2 Target;
	public float ThrowForce;
	public int SelectedAngle;
	public int AngleCount;
	public bool LiveUpdateTarget;
	/// <summary>
	/// 70 percent opaque white, used for both ends of each line drawn here.
	/// </summary>
	private Color start = new Color (1, 1, 1, 0.7f), end = new Color (1, 1, 1, 0.05f);

	public void Start() {
		ThrowForce = Weapon.ThrowForce;
	}

	public void Update() {
		if (ShowTargeting) {
			UpdateTargetingLine ();
		}
	}

	/// <summary>
	/// Draws a 2-unit line in the ThrowAngle direction and restores the previous gizmo color.
	/// </summary>
	public void OnDrawGizmosSelected() {
		Color DiskColor = Color.blue;
		Color DiskWire = Gizmos.color;
		Gizmos.color = Color.blue;

		float cd = Mathf.Cos (ThrowAngle * Mathf.Deg2Rad);
		float sd = Mathf.Sin (ThrowAngle * Mathf.Deg2Rad);
		Gizmos.DrawLine(this.transform.position, this.transform.position + new Vector3 (cd, sd) * 2);
		DiskColor.a = 0.1f;

		Gizmos.color = DiskWire;
	}

	/// <summary>
	/// Uses Target as an offset and solves tan(angle) = (v² ± sqrt(v⁴ − g(g·x² + 2·y·v²))) / (g·x).
	/// Example: v = 10, g = 10, Target = (10,0) gives a root of 0, and both angles are atan(1) =
	/// 45.
	/// </summary>
	public void CalculateAngle() {
		if (Angles == null) {
			Angles = new float[2];
		}
			
		float vsSqr = Mathf.Pow(  ThrowForce, 2f );
		float signX = Mathf.Sign( Target.x );
		float x = Mathf.Abs( Target.x );
		float gM = Weapon.AmmoScript.Force.Gravity.magnitude;
		float sqRot = Mathf.Pow( vsSqr, 2f ) - ( 2f * vsSqr * Target.y + gM * Mathf.Pow( x, 2 ) ) * gM;
		// A negative root means the target is out of reach, and x near 0 would divide by zero; in
		// both cases Angles keeps its old values.
		if (sqRot < 0f || Mathf.Approximately( x, 0f ) ) {
			return;
		}
		float rot = Mathf.Sqrt( sqRot );
		// The plus root gives the steeper angle, so Angles[0] is the high lob and Angles[1] the
		// flatter shot.
		Angles [0] = Mathf.Atan ((vsSqr + rot) / (gM * x)) * Mathf.Rad2Deg;
		Angles [1] = Mathf.Atan ((vsSqr - rot) / (gM * x)) * Mathf.Rad2Deg;

		// Targets to the left mirror both angles, so 30 becomes 150.
		if (signX < 0f) {
			Angles [0] = 180 - Angles [0];
			Angles [1] = 180 - Angles [1];
		}
	}

	public void ThrowDynamite() {
		// The weapon's own force is saved and restored after firing, so the override lasts only
		// for this shot.
		float tForce = Weapon.ThrowForce;
		Weapon.ThrowForce = ThrowForce;
		Quaternion qAngle = Quaternion.Euler( 0f, 0f, ThrowAngle );
		Transform dyn = Weapon.OnWeaponFire ( base.transform.position, Actor.Factions.Player, qAngle );
		Ammo dynScript = dyn.GetComponent<Ammo>();
		dynScript.SourceDamager = BattleSystemHub.CurrentDamager.Player;
		Weapon.ThrowForce = tForce;
	}

	/// <summary>
	/// Lazily creates a child LineRenderer in local space, which takes TargetingLine's material, so
	/// TargetingLine must be set. For each whole degree, the point lies along that direction at
	/// distance |v·cos·(v·sin + v·|sin|) / g|.
	/// </summary>
	public void RecalculateRange ()
	{
		if (RangeCurve == null) {
			GameObject rC = new GameObject ("Range Curve", typeof(LineRenderer));
			rC.transform.parent = transform;
			rC.transform.localPosition = Vector3.zero;
			RangeCurve = rC.GetComponent<LineRenderer> ();
			RangeCurve.useWorldSpace = false;
			RangeCurve.startWidth = 0.1f;
			RangeCurve.endWidth = 0.1f;
			RangeCurve.sortingOrder = 100;
			RangeCurve.startColor = start;
			RangeCurve.endColor = start;	
			RangeCurve.sharedMaterial = TargetingLine.sharedMaterial;
		}

		float gM = Weapon.AmmoScript.Force.Gravity.magnitude;
		float vsSqr = Mathf.Pow(  ThrowForce, 2f );

		List<Vector3> points = new List<Vector3> ();
		for( int i = 0; i < 360; i++ ) {



			float rad = i * Mathf.Deg2Rad;
			float sin = Mathf.Sin( rad );
			float cos = Mathf.Cos( rad );

			Vector2 dir = new Vector2( cos, sin );

			// sqrt(v²·sin²) equals v·|sin|. For upward directions the distance becomes
			// v²·sin(2θ)/g; for downward ones it becomes 0. Example: v = 10, g = 10 at 45 degrees
			// gives 10.
			float dmag = Mathf.Sqrt( vsSqr * Mathf.Pow( sin, 2f ) );

			dmag += ThrowForce * sin;

			dmag *= ThrowForce * cos;
			dmag /= gM;
			dmag = Mathf.Abs( dmag );
			dir *= dmag;
			points.Add( dir );
		}
		RangeCurve.positionCount = points.Count;
		RangeCurve.SetPositions( points.ToArray() );
	}

	/// <summary>
	/// The initial velocity is the unit vector at ThrowAngle scaled by ThrowForce.
	/// ForceSolver.GetTrajectory runs from the current position with the ammo's gravity, mass,
	/// bounciness and friction.
	/// </summary>
	public void UpdateTargetingLine() {
		float cd = Mathf.Cos (ThrowAngle * Mathf.Deg2Rad);
		float sd = Mathf.Sin (ThrowAngle * Mathf.Deg2Rad);
		Vector2 vect = new Vector2( cd, sd );
		vect *= ThrowForce;

		ForceSolver force = Weapon.AmmoScript.Force;

		var points = ForceSolver.GetTrajectory(vect,
											(Vector2)this.transform.position,
											force.Gravity,
											force.Mass,
											force.Bounciness,
											force.StaticFriction,
											force.DynamicFriction);

		for( int i = 0; i < points.Count; i++ ) {
			// Divides by the absolute lossy scale of the line's transform, undoing that scale in x
			// and y.
			points [i] = new Vector3 ( points[i].x / Mathf.Abs( TargetingLine.transform.lossyScale.x ), 
									   points[i].y / Mathf.Abs( TargetingLine.transform.lossyScale.y ) );
		}

		TargetingLine.positionCount = points.Count;
		TargetingLine.SetPositions( points.ToArray() );
		TargetingLine.startWidth = 0.1f;
		TargetingLine.endWidth = 0.1f;
		TargetingLine.sortingOrder = 100;
		TargetingLine.startColor = start;
		TargetingLine.endColor = start;
		// Resets the line's rotation so the points are not rotated with the parent.
		TargetingLine.transform.rotation = Quaternion.Euler( 0f, 0f, 0f );
	}
}
