using UnityEngine;

public class BloodChangeEventContext : EventContextBase
{
	/// <summary>
	/// Carries the blood amount that changed.
	/// </summary>
	public BloodChangeEventContext( MyBehaviour source, int amount ) : base(source) {
		BloodAmount = amount;
	}

	public int BloodAmount;
}
