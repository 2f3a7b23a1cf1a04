/*
 * Shakes the ProCamera2D camera with the preset named in ShakePreset each time an OnHitByShotEvent
 * is received, skipping empty names.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class CameraShakeOnHit : MyBehaviour
{
    public string ShakePreset;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<OnHitByShotEvent>(OnHit);
    }

	void OnHit (EventContextBase context)
	{
		if (ShakePreset != string.Empty)
		{
			ProCamera2DShake.Instance.ShakeUsingPreset(ShakePreset);
		}
	}
}
