using UnityEngine;

public class CameraPositionEventContext : EventContextBase
{
	/// <summary>
	/// Carries the new camera position.
	/// </summary>
	public CameraPositionEventContext( MyBehaviour source, Vector2 nuPos ) : base(source) {
		NewPostion = nuPos;
	}

	public Vector2 NewPostion;
}
