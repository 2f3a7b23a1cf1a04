/*
 * Fades a highlight sprite. Show runs Glow, which ramps alpha from 0 up to MaxAlpha and then
 * pulses it between MaxAlpha and MinAlpha without end. Hide runs Attenuate, which lowers alpha
 * linearly to zero. Both stop all coroutines first, so only one fade runs at a time. State events
 * either pick a sprite by index or, for an index past the list, fade the sprite out while Visible
 * stays unchanged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Highlight : MyBehaviour {

    public List<Sprite>     StateSprites;
    
    public SpriteRenderer   HighlightImage;

    public float            MinAlpha;
    public float            MaxAlpha;

    [Tooltip("How fast should alpha change.")]
    public float            Delta;
    private bool InteractedWith;
	[HideInInspector]
    public bool Visible;
	public bool SwitchOnInteract = true;

	protected override void SubscribeForEvents()
	{
        base.SubscribeForEvents();
        Subscribe<ChangeHighlightStateEvent>(OnStateChange);
	}

	private void OnStateChange(EventContextBase context)
	{
		var stateContext = context as ChangeHighlightStateEventContext;

		// An index past the list fades the sprite out only while Visible, and it does not clear
		// Visible.
		if (stateContext.StateChange >= StateSprites.Count && Visible)
		{
			StopAllCoroutines();
			StartCoroutine(Attenuate());
		}
        else if(stateContext.StateChange < StateSprites.Count)
        {
            HighlightImage.sprite = StateSprites[stateContext.StateChange];
        }
	}

	private void OnButtonFires(EventContextBase context)
    {
		if (!SwitchOnInteract)
			return;

		InteractedWith = !InteractedWith;

		if (InteractedWith)
			Hide();
		else
			Show();
	}

	public void Show()
    {
		StopAllCoroutines();
		StartCoroutine(Glow());
        Visible = true;
	}

	public void Hide()
    {
		StopAllCoroutines();
		StartCoroutine(Attenuate());
        Visible = false;
	}

	private IEnumerator Glow()
	{
		float time = 0f,alpha;
		// Starting at false means the pulse goes downward first once the ramp reaches MaxAlpha.
		bool rising = false;

		while (HighlightImage.color.a < MaxAlpha)
		{
			// SmoothStep clamps its input, so the ramp reaches MaxAlpha when Delta*time reaches 1;
			// with Delta 2, that takes 0.5 s. The ramp always starts at 0 and resets the colour to
			// white.
			alpha = Mathf.SmoothStep(0, MaxAlpha, Delta * time);
			HighlightImage.color = new Color(1,1,1, alpha);

			yield return new WaitForFixedUpdate();
			time += Timeline.fixedDeltaTime;
		}
		time = 0f;
		while (true)
		{
			alpha = 0f;
			if (rising)
			{
				// Each half of the pulse lasts 1/Delta seconds before the direction flips.
				alpha = Mathf.SmoothStep(MinAlpha, MaxAlpha, Delta * time);
				if (alpha >= MaxAlpha)
				{
					rising = false;
					time = 0f;
				}
			}
			else
			{
				alpha = Mathf.SmoothStep(MaxAlpha, MinAlpha, Delta * time);
				if (alpha <= MinAlpha)
				{
					rising = true;
					time = 0f;
				}
			}
			HighlightImage.color = new Color(1, 1, 1, alpha);

			yield return new WaitForFixedUpdate();
			time += Timeline.fixedDeltaTime;
		}
	}

	private IEnumerator Attenuate()
	{
        while(HighlightImage.color.a > 0f)
        {
            // Alpha drops by Delta per second; from 0.8 with Delta 2, it reaches zero after 0.4 s.
            float alpha = HighlightImage.color.a - Delta * Timeline.fixedDeltaTime;
            alpha = alpha < 0f ? 0f : alpha;
            HighlightImage.color = new Color(1, 1, 1, alpha);
            yield return new WaitForFixedUpdate();
        }
    }
}
