using UnityEngine;

public class AreaEventContext : EventContextBase
{
	/// <summary>
	/// Tag and hub are taken from the other collider, which must not be null.
	/// </summary>
	public AreaEventContext( MyBehaviour eventSource, Collider2D otherCollider, bool isEntering ) : base( eventSource ) {
		ObjectCollider = otherCollider;
		IsEntering = isEntering;
		ObjectTag = otherCollider.RootTag();
		ObjectSystemHub = otherCollider.GetComponentInParent<SystemHub> ();

	}

	public Collider2D ObjectCollider { get; set; }
	public SystemHub ObjectSystemHub { get; set; }
	public string ObjectTag { get; set; }
	public bool IsEntering { get; set; }
}
