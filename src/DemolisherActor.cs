/*
 * Enemy actor that throws dynamite and never takes cover. Each dynamite announced through the
 * register event is bound to the arena, logged with its fuse in turns, and watched every physics
 * step. Only once it leaves the arena bounds or comes to rest does the actor take its next
 * instruction or end its action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DemolisherActor : EnemyActor
{
	[Header("Demolisher Actor")]
	public DynamiteWeaponBasic Dynamite;

	public override bool CanUseCover {
		get {
			return false;
		}
	}

	public override DynamiteWeaponBasic ExplosiveWeapon {
		get {
			return Dynamite;
		}
	}

	protected override void SubscribeForEvents() {
		base.SubscribeForEvents();
		this.Subscribe<RegisterDynamiteEvent>(new EventManager.Subscriber(this.DynamiteRegistry), false);
	}

	private void DynamiteRegistry(EventContextBase context)
	{
		DynamiteRegistryEventContext dynamiteRegistryEventContext = context as DynamiteRegistryEventContext;
		dynamiteRegistryEventContext.Dyna.Damager.BattleArena = BattleArena;
		// The fuse count starts at the dynamite's ExplosionDelay, and this actor is recorded as
		// its owner.
		BattleArena.ThrownDynamites.Add(new BattleSystemHub.DynamiteInfo{Owner = this, TurnsLeft = dynamiteRegistryEventContext.Dyna.ExplosionDelay, DynamiteObject = dynamiteRegistryEventContext.Dyna});
		dynamiteRegistryEventContext.Dyna.Arena = BattleArena;
		StartCoroutine(WaitWhileDynamiteIsMoving(dynamiteRegistryEventContext.Dyna));
	}

	public override void OnThrowAction(AIInstruction instruction) {
		base.OnThrowAction(instruction);
		Vector2 deltaFromHead = WeaponController.StraightAimBone.position;
		deltaFromHead.x = WeaponController.HipBone.position.x;
		deltaFromHead -= instruction.Target;
		float angle = instruction.Angle;
		bool flag = true;
		// Angles above 90 degrees aim leftwards: 120 becomes 60 with flag false, so the aim vector
		// gets a negative x.
		if (instruction.Angle > 90f) {
			angle = 180f - angle;
			flag = false;
		}
		// The clamped angle takes the sign of the previous aim's vertical part, and 0.017453292
		// below converts degrees to radians.
		float num = Mathf.Clamp(angle, WeaponController.MinAimAngle, WeaponController.MaxAimAngle) * Mathf.Sign(WeaponController.LastAimVector.y);
			  
		angle = num * 0.017453292f;
		this.WeaponController.LastAimVector = new Vector2(((!flag) ? -1f : 1f) * Mathf.Cos(angle), Mathf.Sin(angle));
		Debug.Log("Aim Vector :" + this.WeaponController.LastAimVector.ToString());
		if ((flag && !MovementController.FacingRight) || (!flag && MovementController.FacingRight))
		{
			MovementController.Flip();
		}
		Notify<EnemyEnterGradedStateEvent>(new EnemyEnterGradedStateContext(this, num, "throw", flag),false);
	}

	public override void OnBattleRegistered() {
		base.OnBattleRegistered();
		WeaponController.AreaDamager.BattleArena = BattleArena;
	}

	public IEnumerator WaitWhileDynamiteIsMoving(ThrowableExplosiveAmmo tnt)
	{
		Queue<Vector2> que = new Queue<Vector2>();
		 que.Enqueue(tnt.transform.position);
		while (true)
		{
			yield return new WaitForFixedUpdate();
			
			// A dynamite outside the arena bounds is removed, and the turn goes on at once.
			if (!BattleArena.CheckDynamiteBounds(tnt)) {
				BattleArena.RemoveDynamite(tnt);
				if (CurrentInstruction >= Instructions.Count) {
					PerformingAction = false;
					CurrentAp = 0;
					SetArenaFacing();
				}
				else {
					CurrentInstruction++;
					FollowInstructions();
				}
				yield break;
			}

			que.Enqueue(tnt.transform.position);
			// Only the last five positions are kept, so four steps of travel are summed. Less than
			// 0.1 units in total counts as at rest, and the dynamite then stays in the arena's
			// list.
			if (que.Count > 5)
			{
				que.Dequeue();
				float totalMovement = 0f;
				Vector2[] arr = que.ToArray();
				for (int i = 0; i < arr.Length - 1;++i) {
					
					totalMovement += (arr[i] - arr[i + 1]).magnitude;
				}

				if (totalMovement < .1f)
				{
					if (CurrentInstruction >= Instructions.Count) {
						PerformingAction = false;
						CurrentAp = 0;
						SetArenaFacing();
					}
					else {
						CurrentInstruction++;
						FollowInstructions();
					}
					yield break;
				}
			}
		}
	}
}
