/*
 * Flashes a full-screen damage image whenever player health drops. The image is held at full
 * opacity for DamageOverlayHoldDurationSeconds, then faded linearly over
 * DamageOverlayFadingDuration.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DamageOverlayComponent : UIComponentBase
{
    public Image DamageOverlay;
    public float DamageOverlayHoldDurationSeconds = 0.1f;
    public float DamageOverlayFadingDuration = 0.5f;


    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<PlayerHealthChangesEvent>(OnPlayerHealthChanges);
    }

    private void OnPlayerHealthChanges(EventContextBase context)
    {
        var realContext = (PlayerHealthChangesContext)context;

        // Only losses flash; each new hit stops all coroutines on this component and restarts the
        // blink at full opacity.
        if (realContext.HealthChange < 0)
        {
            StopAllCoroutines();
            StartCoroutine(BlinkDamageOverlay());
        }
    }

    /// <summary>
    /// Show and Hide are left empty, so the base show and hide never toggle the overlay.
    /// </summary>
    public override void Show()
    {

    }

    public override void Hide() { }

    public IEnumerator BlinkDamageOverlay()
    {
        DamageOverlay.color = new Color(1f, 1f, 1f, 1f);
        yield return Timeline.WaitForSeconds(DamageOverlayHoldDurationSeconds);
        float counter = 0f;

        while (counter < DamageOverlayFadingDuration)
        {
            DamageOverlay.color = new Color(1f, 1f, 1f, 1f - (counter / DamageOverlayFadingDuration));
            counter += Timeline.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
    }



}
