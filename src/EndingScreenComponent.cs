/*
 * Shows the ending screen on enable and disables it again after TimeBeforeClosing seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EndingScreenComponent : UIComponentBase
{

    public Image OverlayImage;
    public Sprite EndingGameSprite;
	public float TimeBeforeClosing;

	public override void OnComponentEnable()
	{
		base.OnComponentEnable();
        Show();

		StartCoroutine(CloseAfterTime(TimeBeforeClosing));
	}

	public IEnumerator CloseAfterTime(float time)
	{
		// Uses Unity's WaitForSeconds, so the game's time scale applies.
		yield return new WaitForSeconds(time);

		OnComponentDisable();
	}

}
