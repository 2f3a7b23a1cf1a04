/*
 * Swaps a sprite according to health. On a health change, it shows the sprite of the smallest
 * threshold at or above the current health fraction. On respawn, it shows the sprite of the
 * largest threshold. The renderer is changed only from these two event handlers.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections.Generic;

public class HealthBasedSpriteSwapper : MyBehaviour {
    [System.Serializable]
    public class HealthFractionSprite
    {
        public float        HealthFraction;
        public Sprite       Sprite;
    }

	public List<HealthFractionSprite>       SpriteCorespondingHealthFraction;
	public SpriteRenderer                   TargetRenderer;

    protected override void SubscribeForEvents()
	{
        base.SubscribeForEvents();
        Subscribe<HealthChangesEvent>(OnHealthChange);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    private void OnRespawn(EventContextBase context)
    {
		// Needs at least one entry. When thresholds tie, the earlier entry is kept, because the
		// comparison is strict.
		float minHealtSoFar = SpriteCorespondingHealthFraction[0].HealthFraction;
		Sprite fullHealthSprite = SpriteCorespondingHealthFraction[0].Sprite;

		for (int i = 0; i < SpriteCorespondingHealthFraction.Count; ++i)
		{
			if (SpriteCorespondingHealthFraction[i].HealthFraction > minHealtSoFar)
			{
                minHealtSoFar = SpriteCorespondingHealthFraction[i].HealthFraction;
                fullHealthSprite = SpriteCorespondingHealthFraction[i].Sprite;
			}
		}

		TargetRenderer.sprite = fullHealthSprite;
	}

	private void OnHealthChange(EventContextBase context)
	{
		var eventContext = context as HealthChangesContext;

		// For example, 30 of 100 gives 0.3. With thresholds 0.25, 0.5 and 1.0, only 0.5 and 1.0
		// qualify, and 0.5 wins as the smaller.
		float fraction = (float)eventContext.CurrentHealth / eventContext.MaxHealth;
		// A starting bound of 2 lets any threshold below 2 qualify.
		float minHealtSoFar = 2f;

		// When no threshold is at or above the fraction, the current sprite stays.
		Sprite fitnessSprite = TargetRenderer.sprite; // Default spirte if for some reason none corespond to specific health fraction.

        for(int i = 0; i < SpriteCorespondingHealthFraction.Count; ++i)
        {
            if(fraction <= SpriteCorespondingHealthFraction[i].HealthFraction && minHealtSoFar > SpriteCorespondingHealthFraction[i].HealthFraction)
            {
                minHealtSoFar = SpriteCorespondingHealthFraction[i].HealthFraction;
                fitnessSprite = SpriteCorespondingHealthFraction[i].Sprite;
            }
        }

        TargetRenderer.sprite = fitnessSprite;
    }
}
