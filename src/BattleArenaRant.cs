/*
 * Plays weighted random voice lines for three battle events: turn start, a negative health change,
 * and the player being hit. Each event first has to pass its own chance roll. Each sound can play
 * RepeatCount times before it drops out of the pool, and when every sound in a list is used up,
 * all counters in that list are refilled.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleArenaRant : MyBehaviour
{
	[Header ("Turn Begins Sounds")]
	[Range(0f, 1.0f)]
	public float TurnBeginsChance;
	public AudioChance[] TurnBeginsSounds;

	[Header ("On Hit Sounds")]
	[Range(0f, 1.0f)]
	public float OnHitChance;
	public AudioChance[] OnHitSounds;

	[Header ("When Player Hit Sounds")]
	[Range(0f, 1f)]
	public float PlayerHitChance;
	public AudioChance[] PlayerHitSounds;

	public AudioSource RantSoundSource;

	public override void Start()
		{
		base.Start();

		// Counters start full, so each entry can be picked RepeatCount times before the list
		// resets.
		for (int i = 0; i < PlayerHitSounds.Length; i++)
			{
			PlayerHitSounds[i].Counter = PlayerHitSounds[i].RepeatCount;
			}

		for (int i = 0; i < TurnBeginsSounds.Length; i++)
			{
			TurnBeginsSounds[i].Counter = TurnBeginsSounds[i].RepeatCount;
			}

		for (int i = 0; i < OnHitSounds.Length; i++)
			{
			OnHitSounds[i].Counter = OnHitSounds[i].RepeatCount;
			}
		}

	protected override void SubscribeForEvents()
		{
		base.SubscribeForEvents();

		Subscribe<HealthChangesEvent>(OnHealthChange, false);
		Subscribe<ActorTurnBeginsEvent>(OnActorTurnBegin, false);
		Subscribe<EnemyHitPlayerEvent>(OnPlayerHit, false);
		}

	private void OnPlayerHit(EventContextBase context)
		{
		// Random.Range(0, 1) can return 1, so a chance of 0 never plays and a chance of 1 plays on
		// almost every roll.
		float check = UnityEngine.Random.Range(0f, 1f);

		if (check < PlayerHitChance)
			{
			if (PlayerHitSounds.Length > 0)
				PlayRandomSound(PlayerHitSounds);
			}
		}

	private void OnActorTurnBegin (EventContextBase context)
		{
		float check = UnityEngine.Random.Range(0f, 1f);

		if (check < TurnBeginsChance)
			{
			if (TurnBeginsSounds.Length > 0)
				PlayRandomSound(TurnBeginsSounds);
			}
		}

	private void OnHealthChange (EventContextBase context)
		{
		HealthChangesContext casted = context as HealthChangesContext;

		// This returns on zero or positive changes, so only negative health changes can play an
		// on-hit sound.
		if (casted.HealthChange >= 0)
			{
			return;
			}

		float check = UnityEngine.Random.Range(0f, 1f);

		if (check < OnHitChance)
			if (OnHitSounds.Length > 0)
				PlayRandomSound(OnHitSounds);
		}

	/// <summary>
	/// Picks an entry with probability proportional to its weight. For weights 1 and 3, the total
	/// is 4. A roll of 2.5 becomes 1.5 after the first entry and -1.5 after the second, so the
	/// second entry plays, and its counter drops by one.
	/// </summary>
	public void PlayRandomSound (AudioChance[] list)
		{
		List<AudioChance> waysChancesFiltered = FilterClockedOutSounds(list);

		float totalWeight = 0;

		for (int i = 0; i < waysChancesFiltered.Count; i++)
			{
			totalWeight += waysChancesFiltered[i].Weight;
			}

		float roll = UnityEngine.Random.Range(0f, totalWeight);
		for (int i = 0; i < waysChancesFiltered.Count; i++)
			{
			roll -= waysChancesFiltered[i].Weight;
			if (roll <= 0)
				{
				waysChancesFiltered[i].SoundSet.PlaySound (RantSoundSource);
				waysChancesFiltered[i].Counter--;
				break;
				}
			}
		}

	/// <summary>
	/// Returns only entries that still have plays left. If none are left, the whole list is
	/// refilled and returned, so the pick always has candidates when the list is not empty.
	/// </summary>
	public List<AudioChance> FilterClockedOutSounds (AudioChance[] list)
		{
		List<AudioChance> result = new List<AudioChance>();
		for (int i = 0; i < list.Length; i++)
			{
			if (list[i].Counter <= 0)
				{
				continue;
				}

			result.Add (list[i]);
			}

		if (result.Count == 0)
			{
			ResetChanceList (list);
			result.AddRange (list);
			}

		return result;
		}

	public void ResetChanceList (AudioChance[] list)
		{
		for (int i = 0; i < list.Length; i++)
			{
			list[i].Counter = list[i].RepeatCount;
			}
		}

	[System.Serializable]
	public class AudioChance 
		{
		public AudioSystem.SoundBundle Sound;
		public SoundMasterControl.AudioClipSet SoundSet;
		public float Weight = 1f;
		public int RepeatCount = 1;

		[ReadOnly]
		public int Counter = 1;
		}
	}
