/*
 * Drives a two-stage boss: at stage 0 it walks and uses cover through the base EnemyActor logic,
 * and from stage 1 on it flies between aerial waypoints with the same planning as FlyerActor.
 * Dropping to AdvanceHealthLimit health or below starts a stage change. ChangingStage is raised,
 * an optional cutscene interrupts the arena, and SetBattleStage(1) runs 1.5 seconds later. While
 * ChangingStage is set, behaviour evaluation is deferred to DelayAI and AI activation is only
 * remembered. Shots aim from the hip's x and the aim bone's y, and the graded aim is clamped to
 * the tri-shot grade range before the weapon stores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class MarshallActor : EnemyActor
{
	/// <summary>
	/// 0 is the grounded stage and any other value the flying one; SetBattleStage mirrors it into
	/// Memory["BossStage"].
	/// </summary>
	[Header("Marshall Properties")]
	public int BattleStage;

	public VideoClip StateChangeCutscene;

	/// <summary>
	/// True from the health trigger until SetBattleStage finishes.
	/// </summary>
	public bool ChangingStage;

	/// <summary>
	/// Records an ActivateAI call that arrived during a stage change, so DelayAI can replay it.
	/// </summary>
	public bool TriedToActivateAI;

	/// <summary>
	/// Grade bounds applied to both plain shots and tri-shots.
	/// </summary>
	public int MinTriGrade = -7;

	public int MaxTriGrade = 7;

	public int AdvanceHealthLimit = 35;

	public MarshallWeaponController MarshallWeapon => WeaponController as MarshallWeaponController;

	public override bool CanBeBloodsucked => false;

	public override bool CanUseCover => BattleStage == 0;

	public override void OnHealthChange(EventContextBase context)
	{
		base.OnHealthChange(context);
		// The stage and ChangingStage checks make this a one-way, one-time switch; later health changes are ignored.
		if (BattleStage > 0 || ChangingStage)
		{
			return;
		}
		HealthChangesContext healthChangesContext = context as HealthChangesContext;
		if (healthChangesContext.CurrentHealth <= AdvanceHealthLimit)
		{
			ChangingStage = true;
			if (StateChangeCutscene != null)
			{
				BattleArena.InteruptWithCutscene(StateChangeCutscene);
			}
			StartCoroutine(DelayStageChange());
		}
	}

	public override void EvaluateBehaviour()
	{
		if (!ChangingStage)
		{
			base.EvaluateBehaviour();
		}
		else
		{
			// Evaluation waits in DelayAI until the stage change ends.
			StartCoroutine(DelayAI());
		}
	}

	public override void ActivateAI()
	{
		// Cleared on every call, so only an activation attempted during the current stage change
		// is remembered.
		TriedToActivateAI = false;
		if (!ChangingStage)
		{
			base.ActivateAI();
		}
		else
		{
			TriedToActivateAI = true;
		}
	}

	public override void NavigateToWaypoint(NavigationMesh2D navMesh, NavigationMesh2D.Waypoint dest, bool dropToGround = false, EnemyMovementController.FacingMode forceFace = EnemyMovementController.FacingMode.NoFlip)
	{
		// Stage 0 uses the grounded base navigation; later stages plan on aerial waypoints.
		if (BattleStage == 0)
		{
			base.NavigateToWaypoint(navMesh, dest, dropToGround, forceFace);
			return;
		}
		List<NavigationMesh2D.NavigationInstruction> list = navMesh.FindPath(base.transform.position, dest.Position, Motion, BattleArena.SlowControl.ActiveSlows, dropToGround, BattleArena.GetTakenWaypoints(this), BattleArena.GetBlockingWaypoints(this), NavigationMesh2D.WaypointType.Aerial);
		if (list == null || list.Count == 0)
		{
			this.Notify<UpdateCoverStatusEvent>(new ToggleEventContext(this, false), false);
			return;
		}
		int num = list.Count;
		if ((list[0].Destination - (Vector2)base.transform.position).magnitude < 0.5)
		{
			num--;
		}
		// Unless IgnoreAP is set, paths are cut to 2 * MoveSpeed steps.
		if (!IgnoreAP && num > 2 * MoveSpeed)
		{
			list = list.GetRange(0, 2 * MoveSpeed);
		}
		base.CurrentWaypoint = navMesh.GetClosestWaypoint(list[list.Count - 1].Destination, NavigationMesh2D.WaypointType.Aerial);
		// The AP cost rounds up: 4 counted steps at MoveSpeed 3 cost 2.
		num = Mathf.CeilToInt((float)num / (float)MoveSpeed);
		MovementController.AddInstrctions(list);
		MovementController.StartCoroutine(MovementController.MoveFlying(forceFace));
		StartCoroutine(ReachedTargetPositionQuery());
		if (!IgnoreAP)
		{
			CurrentAp -= num;
		}
		IgnoreAP = false;
	}

	public override void MoveInstruction(AIInstruction instruct)
	{
		// Stage 0 keeps the base move resolution; later stages search only aerial points, by
		// position within 0.5 units when no name is given, or by case-insensitive name otherwise.
		if (BattleStage == 0)
		{
			base.MoveInstruction(instruct);
			return;
		}
		if (instruct.WaypointName == string.Empty)
		{
			NavigationMesh2D.Waypoint waypoint = null;
			for (int i = 0; i < BattleArena.NavMesh.AerialPoints.Count; i++)
			{
				if ((instruct.Target - BattleArena.NavMesh.AerialPoints[i].Position).magnitude < 0.5f)
				{
					waypoint = BattleArena.NavMesh.AerialPoints[i];
					break;
				}
			}
			if (waypoint != null)
			{
				NavigateToWaypoint(BattleArena.NavMesh, waypoint);
			}
			return;
		}
		NavigationMesh2D.Waypoint waypoint2 = null;
		for (int j = 0; j < BattleArena.NavMesh.AerialPoints.Count; j++)
		{
			if (string.Compare(BattleArena.NavMesh.AerialPoints[j].Name, instruct.WaypointName, ignoreCase: true) == 0)
			{
				waypoint2 = BattleArena.NavMesh.AerialPoints[j];
				break;
			}
		}
		if (waypoint2 != null)
		{
			NavigateToWaypoint(BattleArena.NavMesh, waypoint2);
		}
	}

	public override void ShootInstruction(AIInstruction instruct)
	{
		// The aim origin is the hip's x with the aim bone's y.
		Vector2 vector = WeaponController.StraightAimBone.position;
		Debug.Log("Target :" + instruct.Target.ToString());
		vector.x = WeaponController.HipBone.position.x;
		WeaponController.LastAimVector = instruct.Target - vector;
		Debug.Log("Aim Vector :" + WeaponController.LastAimVector.ToString());
		// Unsigned angle from the horizontal on the target's side, 0 to 90 degrees: an offset of
		// (-3, 4) gives about 53.13 degrees against Vector2.left.
		float num = (WeaponController.LastAimVector.x > 0f) ? Vector2.Angle(Vector2.right, WeaponController.LastAimVector.normalized) : Vector2.Angle(Vector2.left, WeaponController.LastAimVector.normalized);
		// Turns the boss toward the target before shooting.
		if ((WeaponController.LastAimVector.x > 0f && !MovementController.FacingRight) || (WeaponController.LastAimVector.x <= 0f && MovementController.FacingRight))
		{
			MovementController.Flip();
		}
		// The angle is clamped first, then signed by the vertical offset: (1, 4) gives about
		// 75.96, which is clamped to 60 and stays positive. Mathf.Sign returns 1 for zero, so a
		// level shot counts as upward.
		num = Mathf.Clamp(num, WeaponController.MinAimAngle, WeaponController.MaxAimAngle) * Mathf.Sign(WeaponController.LastAimVector.y);
		// A plain shot turns the tri-shot mode off; TriShotAction sends true instead.
		this.Notify<MarshallTrishotEvent>(new ToggleEventContext(this, false), false);
		this.Notify<AIActorShootsEvent>(new ToggleEventContext(this, true), false);
		ShotsFired = 0;
		EnemyEnterGradedStateContext enemyEnterGradedStateContext = new EnemyEnterGradedStateContext(this, num, "shoot");
		this.Notify<GradeRequestEvent>(enemyEnterGradedStateContext, false);
		// Grades outside MinTriGrade to MaxTriGrade are pinned to the nearest bound, e.g. 9
		// becomes 7 with the defaults.
		enemyEnterGradedStateContext.Grade = Mathf.Clamp(enemyEnterGradedStateContext.Grade, MinTriGrade, MaxTriGrade);
		MarshallWeapon.TriShotAimingGrade = enemyEnterGradedStateContext.Grade;
		this.Notify<EnemyEnterGradedStateEvent>(enemyEnterGradedStateContext, false);
	}

	public override void OnBossSpecialAction(AIInstruction instruction)
	{
		// Only the two boss special types act; any other type does nothing.
		switch (instruction.Type)
		{
		case ActionTypes.BossSpecial1:
			PerformingAction = true;
			TriShotAction(instruction);
			break;
		case ActionTypes.BossSpecial2:
		{
			PerformingAction = true;
			// Only the horizontal side of the target matters here: the boss faces it, then the
			// shotgun event fires.
			Vector2 vector = WeaponController.StraightAimBone.position;
			vector.x = WeaponController.HipBone.position.x;
			Vector2 vector2 = instruction.Target - vector;
			SetFacing(vector2.x > 0f);
			this.Notify<MarshallShotgunEvent>(new EventContextBase(this), false);
			break;
		}
		}
	}

	public void TriShotAction(AIInstruction instruct)
	{
		Vector2 vector = WeaponController.StraightAimBone.position;
		Debug.Log("Target :" + instruct.Target.ToString());
		vector.x = WeaponController.HipBone.position.x;
		WeaponController.LastAimVector = instruct.Target - vector;
		Debug.Log("Aim Vector :" + WeaponController.LastAimVector.ToString());
		float num = (WeaponController.LastAimVector.x > 0f) ? Vector2.Angle(Vector2.right, WeaponController.LastAimVector.normalized) : Vector2.Angle(Vector2.left, WeaponController.LastAimVector.normalized);
		if ((WeaponController.LastAimVector.x > 0f && !MovementController.FacingRight) || (WeaponController.LastAimVector.x <= 0f && MovementController.FacingRight))
		{
			MovementController.Flip();
		}
		num = Mathf.Clamp(num, WeaponController.MinAimAngle, WeaponController.MaxAimAngle) * Mathf.Sign(WeaponController.LastAimVector.y);
		this.Notify<MarshallTrishotEvent>(new ToggleEventContext(this, true), false);
		this.Notify<AIActorShootsEvent>(new ToggleEventContext(this, true), false);
		ShotsFired = 0;
		EnemyEnterGradedStateContext enemyEnterGradedStateContext = new EnemyEnterGradedStateContext(this, num, "shoot");
		this.Notify<GradeRequestEvent>(enemyEnterGradedStateContext, false);
		// Same bounds as ShootInstruction, written as explicit comparisons.
		if (enemyEnterGradedStateContext.Grade < MinTriGrade)
		{
			enemyEnterGradedStateContext.Grade = MinTriGrade;
		}
		else if (enemyEnterGradedStateContext.Grade > MaxTriGrade)
		{
			enemyEnterGradedStateContext.Grade = MaxTriGrade;
		}
		Debug.Log("Target grade is " + enemyEnterGradedStateContext.Grade.ToString());
		MarshallWeapon.TriShotAimingGrade = enemyEnterGradedStateContext.Grade;
		this.Notify<EnemyEnterGradedStateEvent>(enemyEnterGradedStateContext, false);
	}

	public override void OnShotHit(Ammo ammo)
	{
		if (ammo != null && ammo.HitPlayer)
		{
			this.Notify<EnemyHitPlayerEvent>(new EventContextBase(this), false);
		}
		ShotsFired++;
		// Same bookkeeping as GunslingerEnemy, but facing is restored with SetArenaFacing instead
		// of a cover-based flip.
		if (WeaponController.ShotCount <= ShotsFired)
		{
			this.Notify<AIActorShootsEvent>(new ToggleEventContext(this, false), false);
			base.PerformingAction = false;
			SetArenaFacing();
			// One AP is spent per finished shot while instructions remain; with none left, AP
			// drops to zero.
			if (Instructions.Count > CurrentInstruction)
			{
				CurrentAp--;
			}
			else
			{
				CurrentAp = 0;
			}
			if (CurrentAp > 0)
			{
				BattleArena.RefocusActor(ContinueActionOnRefocusInIdle);
			}
			ShotsFired = 0;
		}
	}

	public override void BattleArenaRestart()
	{
		base.BattleArenaRestart();
		// A restart always returns the boss to the grounded stage.
		SetBattleStage(0);
	}

	public void SetBattleStage(int stage)
	{
		BattleStage = stage;
		this.Notify<MarshallBattleStageChangeEvent>(new IntEventContext(this, stage), false);
		// Stage 0 snaps to the nearest regular waypoint with pure flying off; other stages leave
		// cover first, then snap to the nearest aerial waypoint.
		if (BattleStage == 0)
		{
			MovementController.PureFlying = false;
			CurrentWaypoint = BattleArena.NavMesh.GetClosestWaypoint(base.transform.position, NavigationMesh2D.WaypointType.Regular);
			base.transform.position = CurrentWaypoint.Position;
		}
		else
		{
			if (ActiveCover != null)
			{
				ActiveCover.LeaveCover(this);
			}
			MovementController.PureFlying = true;
			CurrentWaypoint = BattleArena.NavMesh.GetClosestWaypoint(base.transform.position, NavigationMesh2D.WaypointType.Aerial);
			base.transform.position = CurrentWaypoint.Position;
		}
		Memory["BossStage"].Int = BattleStage;
		// Clearing ChangingStage here releases any DelayAI loop waiting on it.
		ChangingStage = false;
	}

	public IEnumerator DelayAI()
	{
		while (ChangingStage)
		{
			yield return new WaitForFixedUpdate();
		}
		// Calls the base version so the override does not defer again.
		base.EvaluateBehaviour();
		// Pauses one second on the Timeline clock before replaying a remembered activation.
		yield return Timeline.WaitForSeconds(1f);
		if (TriedToActivateAI)
		{
			base.ActivateAI();
		}
		ChangingStage = false;
	}

	public IEnumerator DelayStageChange()
	{
		// Waits 1.5 seconds on the Timeline clock before switching to stage 1.
		yield return Timeline.WaitForSeconds(1.5f);
		SetBattleStage(1);
	}
}
