using UnityEngine;

/// <summary>
/// Ensures that the camera rect is always the same with of world shown, adjusting to different aspect ratios
/// </summary>
public class CameraAspectRatioAdjuster : MyBehaviour
{
	[Tooltip("Aspect ratio the camera should have - so that the width of the world shown is always the same without respect to resolution")]
	public float CameraAspectRatio = 1.77777f;

	public override void Awake()
	{
		base.Awake();
		Camera cam = GetComponent<Camera>();

		// Below 1 the screen is wider than the target, so width is cut and centred; for example
		// 1.7778 / 2.3333 gives a width of 0.762 with 0.119 of border on each side.
		float adjustentRatio = CameraAspectRatio / cam.aspect;
		if (adjustentRatio < 1)
		{
			cam.rect = new Rect((1 - adjustentRatio) / 2, 0, adjustentRatio, 1);
		}
		else
		{
			// Inverted so that the height becomes the fraction below 1 and the bars go top and
			// bottom.
			adjustentRatio = 1.0f / adjustentRatio;
			cam.rect = new Rect(0, (1 - adjustentRatio) / 2, 1, adjustentRatio);
		}
	}
}
