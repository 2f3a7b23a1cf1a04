/*
 * Keeps the turn order for an arena. Actors holds each participant with its start waypoint,
 * CurrentActorIndex marks whose turn it is, and ActorRecords stores the indices saved by
 * RecordActor. NextActor moves the index forward, skipping untargetable, status-blocked and decoy
 * actors, and reports when the round wraps. RemoveActorAndCleanup keeps the index on the right
 * actor after a removal, OnRespawn resets it to 0, and the TransitionActorColor coroutine steps a
 * Spine skeleton's tint.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class BattleArenaActorManager : MyBehaviour {
	[Serializable]
	public class ActorStartPos
	{
		public Actor Act;
		public string WaypointName;
		public bool Default = true;
	}

	[HideInInspector]
	public BattleSystemHub Battle;
	
	public int CurrentActorIndex;
	/// <summary>
	/// Last recorded index, or -1 when nothing is recorded; values are indices into Actors as they
	/// stood when RecordActor ran.
	/// </summary>
	public int LastActorIndex
	{
		get
		{
			if (ActorRecords == null || ActorRecords.Count == 0)
				return -1;
			else
				return ActorRecords[ActorRecords.Count - 1];
		}
	}

	[HideInInspector]
	public List<ActorStartPos> Actors = new List<ActorStartPos>();
	[HideInInspector]
	public List<int> ActorRecords = new List<int>();

	public Actor CurrentActor
	{
		get
		{
			// CurrentActorIndex must lie inside Actors, or the list indexer throws.
			return Actors[CurrentActorIndex].Act;
		}
	}

	public Actor LastActor
	{
		get
		{
			if (ActorRecords == null || ActorRecords.Count == 0)
				return null;
			else
				return Actors[ActorRecords[ActorRecords.Count - 1]].Act;
		}
	}

	public PlayerActor PlayerActor
	{
		get
		{
			// Null when the current actor is not a PlayerActor; EnemyActor below works the same
			// way.
			return CurrentActor as PlayerActor;
		}
	}

	public EnemyActor EnemyActor
	{
		get
		{
			return CurrentActor as EnemyActor;
		}
	}

	public bool CurrentIsPlayer
	{
		get
		{
			return CurrentActor is PlayerActor;
		}
	}

	public bool CurrentIsEnemy
	{
		get
		{
			return CurrentActor is EnemyActor;
		}
	}

	public Actor this[int index]
	{
		get
		{
			return Actors[index].Act;
		}
	}

	public float FadeTime = .26f;

	public Color InactiveColor = Color.white;
	public Color ActiveColor = Color.white;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		Subscribe<RespawnStartsEvent>(OnRespawn);
		Subscribe<BattleEndsEvent>(OnBattleEnd);
		Subscribe<RequestActorEvent>(OnActorRequest);
	}

	private void OnActorRequest(EventContextBase context)
	{
		RequestActorEventContext realContext = context as RequestActorEventContext;
		// Expects a RequestActorEventContext and answers with the current actor.
		realContext.Act = this.CurrentActor;
	}

	private void OnRespawn(EventContextBase context)
	{
		CurrentActorIndex = 0;
	}

	private void OnBattleEnd(EventContextBase context)
	{
		//Either we won or loss. Who cares.
	}

	public void RecordActor()
	{
		if (ActorRecords == null)
			ActorRecords = new List<int>();

		ActorRecords.Add(CurrentActorIndex);
	}  

	public void AssignPlayerActor(PlayerActor actor)
	{
		// Slot 0 belongs to the player, so Actors must already hold at least one entry.
		Actors[0].Act = actor;
		Actors[0].Act.BattleArena = Battle;
	}

	//Returns true if the actor iterator has reached the end of the loop.
	public bool NextActor()
	{
		// An index outside the list skips the deactivation step.
		if (CurrentActorIndex >= 0 && CurrentActorIndex < Actors.Count)
		{
			Debug.Log(CurrentActorIndex + " / " + (Actors.Count - 1));
			//Set the current one to inactive
			CurrentActor.ToggleActive(false);
		}

		//Cycle the next actor
		bool loopEnd = false;
		bool completedLoop = false;
		do
		{
			completedLoop = true;
			CurrentActorIndex++;
			// Passing the end wraps to 0 and returns true at once, so this call neither notifies
			// nor ticks the actor at index 0.
			if (CurrentActorIndex >= Actors.Count)
			{
				CurrentActorIndex = 0;
				return true;
			}

			// Untargetable actors are skipped before the iteration event and the status tick.
			if (Actors[CurrentActorIndex].Act.NotTargetable)
			{
				completedLoop = false;
				continue;
			}

			this.Notify<ActorIteratedEvent>(new ActorEventContext(this,Actors[CurrentActorIndex].Act));
			//Don't count dazed actors.
			if (Actors[CurrentActorIndex].Act.ProcessStatusEffects())
				completedLoop = false;
			// Stunned or dead actors, for which ProcessStatusEffects returned true, and decoys
			// have already been notified and ticked, but the loop still moves past them. Example:
			// with three actors, index 1 and actor 2 stunned, index 2 is ticked and skipped, then
			// index 3 wraps to 0 and the method returns true.
			if (Actors[CurrentActorIndex].Act is DecoyActor)
				completedLoop = false;

		} while (!completedLoop);
		// Reached only when a playable actor was found, so this returns false.
		return loopEnd;
	}

	public void FadeActor(Actor act)
	{
	}

	public void BrightenActor(Actor act)
	{
	}

	public void RemoveActorAndCleanup(Actor act)
	{
		//Find the specified actor. NOTE: This should be used before registering deletion with the Battlesystem or else 
		//"Remove all via object" since that will destroy all gameObjects in the battle sequence with the targeted object!
		int eni = -1;
		// Matches by reference and removes only the first match; an actor that is not in the list
		// changes nothing.
		for (int i = 0; i < Actors.Count; i++)
		{
			if (Actors[i].Act == act)
			{
				eni = i;
				break;
			}
		}

		if (eni == -1)
			return;

		Actors.RemoveAt(eni);

		//Check if we have to account for shifting actors.
		if (CurrentActorIndex > eni)
		{
			// Removing an earlier entry shifts the current one down. For example, removing B from
			// [A,B,C,D] while the index is 2 (C) gives index 1, still C.
			CurrentActorIndex--;
		}
		else if (CurrentActorIndex == eni && eni >= Actors.Count)
		{
			// Removing the current entry when it was last wraps the index to 0. Removing the
			// current entry anywhere else leaves the index on the actor that slid into its place.
			CurrentActorIndex = 0;
		}
	}


	public bool ColorPointReached(bool rising, float value, float target)
	{
		// A rising value finishes at or above the target, a falling one at or below it.
		if (rising)
			return value >= target;
		else
			return value <= target;
	}


	public IEnumerator TransitionActorColor(Actor act, Color target)
	{
		// Steps are 0.02 s apart, so the default FadeTime of 0.26 gives 13 steps, each adding a
		// thirteenth of the channel's difference.
		int stepCount = Mathf.RoundToInt(FadeTime / .02f);
		float deltaR = (target.r - act.GraphicsObject.Skeleton.R) / stepCount;
		float deltaG = (target.g - act.GraphicsObject.Skeleton.G) / stepCount;
		float deltaB = (target.b - act.GraphicsObject.Skeleton.B) / stepCount;

		// Mathf.Sign returns 1 for zero, so a channel already at its target counts as rising and
		// finishes on the first check.
		bool r = false, rRising = Mathf.Sign(deltaR) > 0;
		bool g = false, gRising = Mathf.Sign(deltaG) > 0;
		bool b = false, bRising = Mathf.Sign(deltaB) > 0;

		while (!r || !g || !b)
		{
			// Each channel snaps to its target once it reaches or passes it and then counts as
			// finished; alpha is never touched.
			if (ColorPointReached(rRising, act.GraphicsObject.Skeleton.R, target.r))
			{
				r = true;
				act.GraphicsObject.Skeleton.R = target.r;
			}
			else
			{
				act.GraphicsObject.Skeleton.R = act.GraphicsObject.Skeleton.R + deltaR;
			}

			if (ColorPointReached(gRising, act.GraphicsObject.Skeleton.G, target.g))
			{
				g = true;
				act.GraphicsObject.Skeleton.G = target.g;
			}
			else
			{
				act.GraphicsObject.Skeleton.G = act.GraphicsObject.Skeleton.G + deltaG;
			}

			if (ColorPointReached(bRising, act.GraphicsObject.Skeleton.B, target.b))
			{
				b = true;
				act.GraphicsObject.Skeleton.B = target.b;
			}
			else
			{
				act.GraphicsObject.Skeleton.B = act.GraphicsObject.Skeleton.B + deltaB;
			}
			// One step runs per physics update, and GraphicsObject must be non-null throughout,
			// which the base Actor does not provide.
			yield return new WaitForFixedUpdate();
		}

		// Clears the handle so callers can tell the fade has finished.
		act.FadeCoroutine = null;
	}
}
