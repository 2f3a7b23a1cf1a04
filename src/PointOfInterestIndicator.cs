/*
 * Pulses a sprite's scale between MinScale and MaxScale while active, starting in Start when
 * PulseOnAwake is set. Activate shows the sprite and starts the pulsing coroutine. Deactivate
 * hides it and lets the coroutine end.
 */
using UnityEngine;
using System.Collections;

public class PointOfInterestIndicator : MyBehaviour
{
    public bool PulseOnAwake;

    public SpriteRenderer PoIIndicator;
    public float MaxScale;
    public float MinScale;
    public float ScaleSpeed;
    private bool Indicating;

    public override void Start()
    {
        base.Start();
        if (PulseOnAwake)
            Activate();
    }

    public void Activate()
    {
        Indicating = true;
        PoIIndicator.enabled = true;
        StartCoroutine(MoveIndicator());
    }

    public void Deactivate()
    {
        // The loop exits at its next check, after the pending wait, and the last scale is kept.
        Indicating = false;
        PoIIndicator.enabled = false;
    }

    private IEnumerator MoveIndicator()
    {
        bool rising = true;
        float time = 0;
        while (Indicating)
        {
            float scale = 0;
            if (rising)
            {
                // SmoothStep clamps its third argument to 0..1, so the scale reaches MaxScale
                // exactly when time * ScaleSpeed hits 1, which flips direction and restarts time.
                // With ScaleSpeed 2, each half pulse lasts 0.5 of accumulated fixedDeltaTime.
                scale = Mathf.SmoothStep(MinScale, MaxScale, time * ScaleSpeed);
                if (scale >= MaxScale)
                {
                    rising = false;
                    time = 0;
                }
            }
            else
            {
                scale = Mathf.SmoothStep(MaxScale, MinScale, time * ScaleSpeed);
                if (scale <= MinScale)
                {
                    rising = true;
                    time = 0;
                }
            }
            PoIIndicator.gameObject.transform.localScale = new Vector3(scale, scale, scale);

            yield return new WaitForFixedUpdate();

            time += Timeline.fixedDeltaTime;
        }
    }
}
