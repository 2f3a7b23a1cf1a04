/*
 * Implements a dash skill: the player picks a free waypoint to the left or right along a straight
 * chain of Normal links, dashes there while hurting enemies on the waypoints passed, and stabs the
 * enemy standing just beyond the landing spot. HasTargets builds the two candidate lists.
 * TargetSpot moves a signed selection over them with horizontal input and places the marker, using
 * SearchTargetToSide to find the next free entry. OnActivation finds the victim behind WayTarget
 * and starts the move, OnWaypointReached applies pass-through damage, and
 * AnimationCallbackActivation deals the backstab hit.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BackstabSkill", menuName = "Skills/Backstab")]
public class BackstabSkill : SkillBase
{
    [Header("Backstab properties")]
    public int MinDist = 1;
    /// <summary>
    /// Indexed by level: [0] for LevelOne and [1] for every other level. OnWaypointReached deals it
    /// to enemies on a reached waypoint.
    /// </summary>
    public int[] PassThroughDamage = new int[] { 0, 1 };
    /// <summary>
    /// Added to melee damage for the backstab. GetDamage adds nothing beyond LevelTwo, while
    /// AnimationCallbackActivation uses [1] for every level other than LevelOne.
    /// </summary>
    public int[] BackStabBonusDamge = new int[] { 1, 1 };
    /// <summary>
    /// Candidate landing spots, nearest first, beginning two waypoints from the actor. HasTargets
    /// rebuilds them and OnSkillSelect sets them to null.
    /// </summary>
    public List<NavigationMesh2D.Waypoint> LeftWays;
    public List<NavigationMesh2D.Waypoint> RightWays;
    public GameObject SpritePrefab;
    /// <summary>
    /// The Vector3 literal converts to a Vector2, so the marker sits one unit below the chosen
    /// waypoint.
    /// </summary>
    public Vector2 Offset = new Vector3(0, -1);
    public JumpingIndicator Marker;
    public float Speed = 8;

    public BattleSystemHub LastBattle;
    public Actor ActorTarget;
    public bool ManualMovementActivation;

    [ReadOnly]
    public int Selected;

    public NavigationMesh2D.Waypoint WayTarget
    {
        get {
            // E.g. Selected -2 gives i 1 and LeftWays[1]. Selected 3 gives RightWays[2], or null
            // if the right list holds fewer than three waypoints.
            int i = Mathf.Abs(Selected) - 1;
            if (Selected < 0)
                return i < LeftWays.Count ? LeftWays[i] : null;
            else if (Selected > 0)
                return i < RightWays.Count ? RightWays[i] : null;
            else
                return null;
        }
    }

    public override int GetDamage(PlayerActor act)
    {
        int dmg = act.GetMeleeDamage();
        dmg += CurrentLevel == SkillLevel.LevelOne ? BackStabBonusDamge[0] : CurrentLevel == SkillLevel.LevelTwo ? BackStabBonusDamge[1] : 0;
        return dmg;
    }

    public override void OnSkillSelect()
    {
        base.OnSkillSelect();
        // Nulling both lists makes the next TargetSpot call go through SetStartPoint, which
        // creates the marker and rebuilds them.
        Selected = 0;
        RightWays = null;
        LeftWays = null;
        ActorTarget = null;
    }
    public override void OnSkillDeselect()
    {
        base.OnSkillDeselect();
        if (Marker != null)
        {
            Destroy(Marker.gameObject);
            Marker = null;
        }
    }

    public override NavigationMesh2D.Waypoint[] TargetSpot(PlayerActor actor, Vector2 delta)
    {
        // Kept for OnActivation, which receives no actor.
        LastBattle = actor.BattleArena;
        List<NavigationMesh2D.Waypoint> taken = LastBattle.GetBlockingWaypoints(actor);
        List<NavigationMesh2D.Waypoint> target = Selected > 0 ? RightWays : Selected < 0 ? LeftWays : null;
        // After selection the first call only builds the lists and the marker; Selected is still
        // 0, so the marker goes to the actor's own waypoint.
        if (RightWays == null || LeftWays == null)
            SetStartPoint(actor);
        else if (Mathf.Abs(delta.x) > 0.1f)
        {
            // Moving right from a left pick steps back toward the actor and can cross to the right
            // side. From a right pick, or from no pick, it steps further out to the right.
            if (delta.x > 0)
            {
                if (Selected < 0)
                    Selected = SearchTargetToSide(Selected, false, actor, false);
                else if (Selected > 0)
                    Selected = SearchTargetToSide(Selected, true, actor, true);
                else if (RightWays != null && RightWays.Count > 0)
                    Selected = SearchTargetToSide(Selected, true, actor, true);
            }
            else
            {
                // Mirror of the right-input case: from a left pick it steps further left, and from
                // a right pick it steps back toward the actor.
                if (Selected < 0)
                    Selected = SearchTargetToSide(Selected, false, actor, true);
                else if (Selected > 0)
                    Selected = SearchTargetToSide(Selected, true, actor, false);
                else if (LeftWays != null && LeftWays.Count > 0)
                    Selected = SearchTargetToSide(Selected, false, actor, true);
            }
            if (Selected > 0)
                target = RightWays;
            else if (Selected < 0)
                target = LeftWays;
        }

        if (target == null)
        {
            Marker.TargetPosition = actor.CurrentWaypoint.Position + Offset;
            return null;
        }
        else
        {
            // The path is the first |Selected| entries of the chosen list. E.g. Selected -3
            // returns LeftWays[0..2], nearest first, ending at the landing spot.
            int amount = Mathf.Abs(Selected);
            Marker.TargetPosition = target[amount - 1].Position + Offset;
            return target.GetRange(0, amount).ToArray();
        }
    }

    public override bool CanUseSkill(PlayerActor act)
    {
        bool ret = base.CanUseSkill(act);

        // HasTargets also rebuilds RightWays and LeftWays as a side effect.
        if (HasTargets(act))
            return ret;

        return false;
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);

        // The victim spot is the waypoint one link past WayTarget in the dash direction; with no
        // such link it is null.
        NavigationMesh2D.WaypointLink behindLink = Selected > 0 ? WayTarget.RightLink : WayTarget.LeftLink;
        NavigationMesh2D.Waypoint behindWay = behindLink != null ? behindLink.Other(WayTarget) : null;
        for (int i = 0; i < LastBattle.ActorManager.Actors.Count; i++)
        {
            Actor curr = LastBattle.ActorManager[i];

            if (curr.NotTargetable)
                continue;

            if (curr.CurrentWaypoint == behindWay)
            {
                if (curr.Alive && curr.Affiliation != Actor.Factions.Player)
                    ActorTarget = curr;
                // The scan stops at the first targetable actor on that waypoint, so an ally or a
                // dead actor there means ActorTarget is not assigned here.
                break;
            }
        }
        // Tells the control whether a victim was found before the move starts, with
        // OnWaypointReached as the move's callback.
        control.SetBackstabInfo(ActorTarget != null);
        control.SkillMoveActor(WayTarget, OnWaypointReached, ManualMovementActivation, Speed);
    }
    public override void AnimationCallbackActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.AnimationCallbackActivation(pos, direction, control);
        // Computed from the control's melee value plus the level bonus, not through GetDamage.
        int damage = control.GetMeleeDamage() + (CurrentLevel == SkillLevel.LevelOne? BackStabBonusDamge[0] : BackStabBonusDamge[1]);
        ActorTarget.DealDamage(damage, pos, Ammo.DamageType.SkillMelee, BattleSystemHub.CurrentDamager.Player);
    }

    public void OnWaypointReached(PlayerActor actor, NavigationMesh2D.Waypoint way)
    {
        int dmg = CurrentLevel == SkillLevel.LevelOne ? PassThroughDamage[0] : PassThroughDamage[1];
        // Poison needs the actor's QuickAndDirtySkill to exist with a level above 0.
        bool poison = actor.QuickAndDirtySkill != null && actor.QuickAndDirtySkill.CurrentLevel > 0;

        // A pass-through value of 0 still calls DealDamage with 0 but never poisons; a negative
        // value skips the scan.
        if (dmg >= 0)
        {
            for (int i = 0; i < actor.BattleArena.ActorManager.Actors.Count; i++)
            {
                Actor curr = actor.BattleArena.ActorManager[i];

                // Skips the dasher's own faction and untargetable actors; dead actors are not
                // filtered here.
                if (curr.Affiliation == actor.Affiliation || curr.NotTargetable)
                    continue;

                if (curr.CurrentWaypoint == way)
                {
                    curr.DealDamage(dmg, actor.transform.position, Ammo.DamageType.SkillMelee, BattleSystemHub.CurrentDamager.Player);
                    if (poison && dmg > 0)
                        curr.AddPoison(actor.QuickAndDirtySkill.GetValI("poison_damage"), actor.QuickAndDirtySkill.GetValI("poison_duration"));
                }
            }
        }
    }

    /// <summary>
    /// Returns a new signed pick, starting from start, on the given side, skipping waypoints that
    /// other actors have taken. With rise the search goes away from the actor, otherwise toward it.
    /// </summary>
    public int SearchTargetToSide(int start, bool right, PlayerActor act, bool rise)
    {
        List<NavigationMesh2D.Waypoint> taken = act.BattleArena.GetTakenWaypoints(act);
        int i = Mathf.Abs(start);
        List<NavigationMesh2D.Waypoint> pool = right ? RightWays : LeftWays;
        int pos = right ? 1 : -1;

        if (rise)
        {
            // With i = |start| the current pick is pool[i-1], so the scan begins one step further
            // out. E.g. start 2 checks RightWays[2] first and returns 3 if it is free.
            for (; i < pool.Count; i++)
            {
                if (!taken.Contains(pool[i]))
                    return (i + 1) * pos;
            }
        }
        else
        {
            // Steps back to the entry nearer the actor. E.g. start -3 gives i 1, which checks
            // LeftWays[1] and then LeftWays[0].
            i -= 2;
            for (; i >= 0; i--)
            {
                if (!taken.Contains(pool[i]))
                    return (i + 1) * pos; ;
            }

            // If nothing is free closer in, it jumps to the first free entry on the other side.
            // E.g. start -1 while pressing right yields the nearest free right pick.
            i = SearchTargetToSide(0, !right, act, true);
            if (i != 0)
                return i;
        }

        // If nothing is free, the pick stays where it was.
        return start;
    }

    /// <summary>
    /// Rebuilds both lists, which are non-null afterwards but may be empty, and reports whether any
    /// listed waypoint is not taken.
    /// </summary>
    public bool HasTargets(PlayerActor actor)
    {
        List<NavigationMesh2D.Waypoint> taken = actor.BattleArena.GetTakenWaypoints(actor);

        RightWays = new List<NavigationMesh2D.Waypoint>();
        LeftWays = new List<NavigationMesh2D.Waypoint>();

        // Only Normal links count. The waypoint right next to the actor is skipped, so the dash
        // lands at least two steps away.
        if (actor.CurrentWaypoint.RightLink != null && actor.CurrentWaypoint.RightLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
        {
            NavigationMesh2D.Waypoint start = actor.CurrentWaypoint.RightLink.Other(actor.CurrentWaypoint);
            if (start.RightLink != null && start.RightLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
                RightWays = SearchWaypointsToSide(start.RightLink.Other(start), true, actor.MoveSpeed-2);
        }


        if (actor.CurrentWaypoint.LeftLink != null && actor.CurrentWaypoint.LeftLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
        {
            NavigationMesh2D.Waypoint start = actor.CurrentWaypoint.LeftLink.Other(actor.CurrentWaypoint);
            if (start.LeftLink != null && start.LeftLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
                LeftWays = SearchWaypointsToSide(start.LeftLink.Other(start), false, actor.MoveSpeed - 2);
        }

        for (int i = 0; i < RightWays.Count;i++)
        {
            if (!taken.Contains(RightWays[i]))
                return true;
        }
        for (int i = 0; i < LeftWays.Count;i++)
        {
            if (!taken.Contains(LeftWays[i]))
                return true;
        }
        return false;
    }


    public void SetStartPoint(PlayerActor act)
    {
        if (Marker == null)
        {
            // Created once and reused until OnSkillDeselect destroys it.
            GameObject obj = Instantiate(SpritePrefab, Vector2.zero, Quaternion.Euler(0, 0, 0), MasksHolder.Instance.DynamicObjectsParent.transform);
            Marker = obj.GetComponent<JumpingIndicator>();
        }

        HasTargets(act);
    }

    /// <summary>
    /// Follows links in one direction, collecting start and the waypoints past it until a missing
    /// or non-Normal link ends the chain or len + 1 waypoints are held. A len below 0 yields an
    /// empty list.
    /// </summary>
    public List<NavigationMesh2D.Waypoint> SearchWaypointsToSide(NavigationMesh2D.Waypoint start, bool right, int len)
    {
        List<NavigationMesh2D.Waypoint> ret = new List<NavigationMesh2D.Waypoint>();

        NavigationMesh2D.Waypoint curr = start;

        while (curr != null && ret.Count <= len)
        {
            ret.Add(curr);

            if (right)
            {
                if (curr.RightLink != null && curr.RightLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
                    curr = curr.RightLink.Other(curr);
                else
                    curr = null;
            }
            else
            {
                if (curr.LeftLink != null && curr.LeftLink.Setting.Type == NavigationMesh2D.LinkType.Normal)
                    curr = curr.LeftLink.Other(curr);
                else
                    curr = null;
            }
        }

        return ret;
    }

    public override void GetGridDistance(Actor act, ref int start, ref int full, ref int dot, ref bool useBlocks)
    {
        // Reports MinDist as start and the actor's MoveSpeed as full, with dot 0 and useBlocks
        // off.
        start = MinDist;
        full = act.MoveSpeed;
        dot = 0;
        useBlocks = false;
    }
}
