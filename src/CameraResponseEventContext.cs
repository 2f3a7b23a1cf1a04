using UnityEngine;

public class CameraResponseEventContext : EventContextBase
{
	/// <summary>
	/// Carries the action to invoke as the camera's response.
	/// </summary>
	public CameraResponseEventContext( MyBehaviour source, System.Action response ) : base(source) {
		ResponseAction = response;
	}

	public System.Action ResponseAction;
}
