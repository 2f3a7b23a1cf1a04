/*
 * Enemy actor that is itself the bomb: hits from a primary weapon, explosion or skill weapon make
 * it blow up with its own Radius and Damage, and its special action sets up the same blast.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynaMiteActor : EnemyActor
{
	[Header("Dyna Mite properties")]
	public float Radius = 3f;
	public int Damage = 3;

	public override bool CanUseCover {
		get {
			return false;
		}
	}

	public override bool CanBeBloodsucked {
		get {
			return false;
		}
	}

	public override void OnHealthChange(EventContextBase context)
	{
		base.OnHealthChange(context);
		HealthChangesContext ctx = context as HealthChangesContext;
		switch (ctx.SourceOfChange)
		{
			case Ammo.DamageType.PrimaryWeapon:
			case Ammo.DamageType.Explosion:
			case Ammo.DamageType.SkillWeapon:
				{
					WeaponController.Demolition = true;
					WeaponController.AreaDamager.BattleArena = BattleArena;
					WeaponController.AreaDamager.Radius = this.Radius;
					WeaponController.AreaDamager.Damage = this.Damage;
					WeaponController.DetonateSelf();
				}
				break;
		}
	}

	public override void OnSpecialAction(AIInstruction instruction) {
		base.OnSpecialAction(instruction);
		WeaponController.Demolition = true;
		WeaponController.AreaDamager.BattleArena = BattleArena;
		WeaponController.AreaDamager.Radius = this.Radius;
		WeaponController.AreaDamager.Damage = this.Damage;
		// Here the blast is only configured; PerformingAction marks the actor busy while the
		// melee-attack event plays out.
		PerformingAction = true;
		Notify<MeleeAttackTriggeredEvent>(new EventContextBase(this), false);
	}

	public override string GetActionName()
	{
		// A move followed by a special reads as Move and Boom only when the move target lies more
		// than 1 unit from the current waypoint; a named waypoint's position wins over the raw
		// target.
		if (Instructions.Count == 2 && Instructions[0].Type == ActionTypes.Move) {
			NavigationMesh2D.Waypoint wp = BattleArena.NavMesh.GetWaypointByName(Instructions[0].WaypointName);
			Vector2 pos = wp == null ? Instructions[0].Target : wp.Position;
			if (Instructions[1].Type == ActionTypes.Special) {
				if (Vector2.Distance(pos, CurrentWaypoint.Position) > 1f) {
					return "Move and Boom";
				}
				else {
					return "Boom";
				}
			}
		}
		// Otherwise the first Pass or Special in the list sets the label.
		for (int i = 0; i < Instructions.Count;++i) {
			switch (Instructions[i].Type) {
				case ActionTypes.Pass: return "Pass";
				case ActionTypes.Special: return "Boom";
			}
		}
		return base.GetActionName();
	}
}
