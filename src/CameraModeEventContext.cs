using UnityEngine;

public class CameraModeEventContext : EventContextBase
{
	/// <summary>
	/// Carries the camera mode to switch to.
	/// </summary>
	public CameraModeEventContext( MyBehaviour source, ProCamera2DController.CameraMode mode ) : base(source) {
		Mode = mode;
	}

	public ProCamera2DController.CameraMode Mode;
}
