using UnityEngine;

public class BulletCameraCallbackEventContext : EventContextBase
{
	/// <summary>
	/// Exactly one of ShotToSolve and ShotSet is set; the other is null.
	/// </summary>
	public BulletCameraCallbackEventContext( MyBehaviour source, Ammo shot ) : base(source) {
		ShotToSolve = shot;
		ShotSet = null;
	}

	public BulletCameraCallbackEventContext( MyBehaviour source, Ammo[] set ) : base(source) {
		ShotToSolve = null;
		ShotSet = set;
	}

	public Ammo ShotToSolve;
	public Ammo[] ShotSet;
}
