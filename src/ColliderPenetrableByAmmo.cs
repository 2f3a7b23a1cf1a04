/*
 * Marks a collider that some factions' shots pass through, decided by a bit mask of blocked
 * factions; HumanShield is shown read-only in the inspector.
 */
using UnityEngine;

public class ColliderPenetrableByAmmo : MyBehaviour
{
	public enum PropertyType
	{
		Player,
		Enemy,
		Neutral
	}

	public bool ToggleOnInteract;

	[FlagEnumProperty]
	public Actor.Factions Blocks;
	[ReadOnly]
	public Health HumanShield;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		Subscribe<ButtonTriggerFiresEvent>(OnInteract);
	}

	private void OnInteract(EventContextBase context)
	{
		if (ToggleOnInteract)
		{
		}
	}

	public bool CanPenetrate(Actor.Factions faction)
	{
		// Example: with Blocks set to Player|Enemy (3), WildAnimals (4) gives 3 & 4 = 0 and
		// passes, while Enemy (2) is stopped; None always passes.
		return (faction & Blocks) == 0;
	}

}
