using UnityEngine;

public class DestructionDelayEventContext : EventContextBase
{
	/// <summary>
	/// Starts empty; the responder fills in DelayScript.
	/// </summary>
	public DestructionDelayEventContext( MyBehaviour source ) : base(source) {
	}

	public AmmoDestructionDeley DelayScript;
}
