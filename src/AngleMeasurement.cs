/*
 * Measures angles, in degrees, between unit directions running from the end object to the tip
 * object. The Calculate methods sample the current direction and keep only extremes: the lowest
 * for the minimum, and the highest for the break and the maximum. CheckZero can reset the
 * reference direction. Update recomputes all angles once whenever calculate is set, with an extra
 * lower break reference in crouch mode. Each angle is acos of a dot product, so it is unsigned and
 * lies between 0 and 180.
 */
using UnityEngine;

public class AngleMeasurement : MonoBehaviour {
	/// <summary>
	/// Static backing field; Start assigns it, so the instance whose Start runs last is the one
	/// exposed.
	/// </summary>
	private static AngleMeasurement singleton;
	public GameObject end;
	public GameObject tip;
	public Vector2 zero = Vector2.right;
	public Vector2 breakBotVec = Vector2.right;
	public Vector2 minimalVec = Vector2.right;
	public Vector2 breakVec = Vector2.right;
	public Vector2 maximalVec = Vector2.right;
	public float minAngle;
	public float breakBotAngle;
	public float breakAngle;
	public float maxAngle;
	/// <summary>
	/// Counts calls to CalculateMin; the first 99 of them only increment it.
	/// </summary>
	public int counter;
	/// <summary>
	/// Set to request one recomputation in Update, which clears it afterwards.
	/// </summary>
	public bool calculate;
	public bool crouch;

	public static AngleMeasurement Singleton {
		get{ return singleton; }
		set{ singleton = value; }
	}

	public void Start() {
		Singleton = this;
	}

	// Update is called once per frame
	void Update () {
		// Example: with zero = (1,0) and minimalVec = (0,-1), the dot product is 0 and acos gives
		// 90 degrees.
		if (calculate) {
			if (!crouch) {
				float dProd = Vector2.Dot (zero, minimalVec);
				minAngle = Mathf.Acos (dProd);
				minAngle *= Mathf.Rad2Deg;

				dProd = Vector2.Dot (zero, breakVec);
				breakAngle = Mathf.Acos (dProd);
				breakAngle *= Mathf.Rad2Deg;

				dProd = Vector2.Dot (breakVec, maximalVec);
				maxAngle = Mathf.Acos (dProd);
				maxAngle *= Mathf.Rad2Deg;
			} else {
				float dProd = Vector2.Dot (zero, breakBotVec);
				breakBotAngle = Mathf.Acos (dProd);
				breakBotAngle *= Mathf.Rad2Deg;

				dProd = Vector2.Dot (minimalVec, breakBotVec);
				minAngle = Mathf.Acos (dProd);
				minAngle *= Mathf.Rad2Deg;

				dProd = Vector2.Dot (zero, breakVec);
				breakAngle = Mathf.Acos (dProd);
				breakAngle *= Mathf.Rad2Deg;

				dProd = Vector2.Dot (breakVec, maximalVec);
				maxAngle = Mathf.Acos (dProd);
				maxAngle *= Mathf.Rad2Deg;
			}
				

			calculate = false;
		}
	}

	public void CalculateMin() {
		counter++;
		// Calls 1 to 99 return here; sampling starts on the 100th call.
		if (counter < 100)
			return;
			
		Vector3 dir = tip.transform.position - end.transform.position;
		dir.Normalize ();

		// minimalVec only ever moves downward, so it holds the lowest direction seen since it was
		// last set.
		if (dir.y < minimalVec.y) {
			
			minimalVec = dir;

			float dProd = Vector2.Dot (zero, minimalVec);
			float angle = Mathf.Acos (dProd);
			angle *= Mathf.Rad2Deg;
			minAngle = angle;
		}		
	}

	public void CalculateMax() {
		Vector3 dir = tip.transform.position - end.transform.position;
		dir.Normalize ();

		// Keeps the highest direction; maxAngle is measured from breakVec, not from zero.
		if (dir.y > maximalVec.y) {
			
			maximalVec = dir;

			float dProd = Vector2.Dot (breakVec, maximalVec);
			float angle = Mathf.Acos (dProd);
			angle *= Mathf.Rad2Deg;
			maxAngle = angle;
		}		
	}

	public void CalculateBreak() {
		Vector3 dir = tip.transform.position - end.transform.position;
		dir.Normalize ();

		// breakVec also only moves upward.
		if (dir.y > breakVec.y) {
			
			breakVec = dir;

			float dProd = Vector2.Dot (zero, breakVec);
			float angle = Mathf.Acos (dProd);
			angle *= Mathf.Rad2Deg;
			breakAngle = angle;
		}		
	}

	public void CheckZero(float angle) {
		Vector3 dir = tip.transform.position - end.transform.position;
		dir.Normalize ();

		// The reference direction is replaced only when the caller passes an angle approximately
		// equal to 0.
		if (Mathf.Approximately (angle, 0f)) {
			zero = Vec3ToVec2 (dir);
		}
	}

	public Vector2 Vec3ToVec2(Vector3 inp) {
		return new Vector2 (inp.x, inp.y);
	}
}
