using UnityEngine;

/// <summary>
/// Scales the object by the ratio of screen height to TargetHeight every frame; for example, 1440 /
/// 1080 gives 1.333. TargetHeight must not be zero.
/// </summary>
public class SpineAnimationUIScaler : MyBehaviour
{
    public float TargetHeight;
	
	// Update is called once per frame
	public override void Update()
    {
        base.Update();
        transform.localScale = new Vector2(Screen.height / TargetHeight, Screen.height / TargetHeight);

	}
}
