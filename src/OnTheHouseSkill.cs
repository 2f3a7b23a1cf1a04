/*
 * Heals the caster and allied player actors on the directly linked neighbouring waypoints.
 * TargetSelect rebuilds Targets on each call, always with the caster first. It then adds a left
 * and a right neighbour when that link is Normal and a PlayerActor stands there, and moves or
 * creates a pointer sprite over each target. The animation callback heals every target by 20.
 * Selecting clears targets and pointers, deselecting destroys only the pointers, and usability
 * depends on blood alone.
 */
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName = "On_The_House", menuName = "Skills/AreaHeal")]
public class OnTheHouseSkill : SkillBase
{
    public GameObject SpritePrefab;
    /// <summary>
    /// Pointer sprites are kept between calls and reused by MarkActor instead of being recreated.
    /// </summary>
    [ReadOnly]
    public Transform LeftPointer;
    [ReadOnly]
    public Transform CenterPointer;
    [ReadOnly]
    public Transform RightPointer;
    public List<Actor> Targets;
    [Header("Those Who Dig settings")]
    public Vector3 Offset = new Vector3(0f, -1f, 0f);

    public override void OnSkillSelect()
    {
        // Called when the skill is selected and applied to players battle state
        base.OnSkillSelect();
        ClearAllData();
    }
    public override void OnSkillDeselect()
    {
        // Called when the skill is deselected
        base.OnSkillDeselect();
        ClearPointers();
    }

    /// <summary>
    /// Only compares CurrentBlood with BloodCost, and the base check is not called.
    /// </summary>
    public override bool CanUseSkill(PlayerActor act)
    {
        return act.CurrentBlood >= BloodCost;
    }
    /// <summary>
    /// Targets is cleared and rebuilt on each call, so repeated calls while aiming do not
    /// accumulate entries.
    /// </summary>
    public override Actor[] TargetSelect(PlayerActor actor, float delta)
    {
        base.TargetSelect(actor, delta);
        NavigationMesh2D.WaypointLink left = actor.CurrentWaypoint.LeftLink;
        // Only Normal links count as neighbours, so a missing link or any other link type leaves
        // that side empty.
        bool leftExist = left != null && left.Setting.Type == NavigationMesh2D.LinkType.Normal;
        NavigationMesh2D.WaypointLink right = actor.CurrentWaypoint.RightLink;
        bool rightExist = right != null && right.Setting.Type == NavigationMesh2D.LinkType.Normal;
        
        Targets.Clear();
        Targets.Add(actor);
        // The caster is always a target and always gets the center pointer.
        CenterPointer = MarkActor(actor, CenterPointer);
        if (leftExist)
        {
            NavigationMesh2D.Waypoint other = left.Other(actor.CurrentWaypoint);
            Actor t = null;
            // The first targetable actor found on the neighbouring waypoint ends the search. If it
            // is not a PlayerActor, that side gets no target even when a player also stands there.
            for (int i = 0; i < actor.BattleArena.ActorManager.Actors.Count; i++)
            {
                if (actor.BattleArena.ActorManager[i].NotTargetable) continue;
                if (actor.BattleArena.ActorManager[i].CurrentWaypoint == other)
                {
                    if (actor.BattleArena.ActorManager[i] is PlayerActor)
                    {
                        t = actor.BattleArena.ActorManager[i];
                        Targets.Add(t);
                    }
                    break;
                }
            }
            if (t != null)
            {
                LeftPointer = MarkActor(t, LeftPointer);
            }
        }
        if (rightExist)
        {
            NavigationMesh2D.Waypoint other = right.Other(actor.CurrentWaypoint);
            Actor t = null;
            for (int i = 0; i < actor.BattleArena.ActorManager.Actors.Count; i++)
            {
                if (actor.BattleArena.ActorManager[i].NotTargetable) continue;
                if (actor.BattleArena.ActorManager[i].CurrentWaypoint == other)
                {                    
                    if (actor.BattleArena.ActorManager[i] is PlayerActor)
                    {
                        t = actor.BattleArena.ActorManager[i];
                        Targets.Add(t);
                    }
                    break;
                }
            }
            if (t != null)
            {
                RightPointer = MarkActor(t, RightPointer);
            }
        }
        return Targets.ToArray();
    }
    public override void OnActivation(Vector2 pos, Vector2 direction, SecondarySkillControl control)
    {
        base.OnActivation(pos, direction, control);        
    }    

    public override void AnimationCallbackActivation(Vector2 pos, Vector2 direction, SecondarySkillControl control)
    {
        base.AnimationCallbackActivation(pos, direction, control);
        // The heal is fixed at 20 per target and uses the Targets last built by TargetSelect.
        for (int i = 0; i < Targets.Count; i++)
        {
            Targets[i].HealActor(20);
        }
    }

    /// <summary>
    /// Reuses an existing pointer by moving and reactivating it, and instantiates a new sprite only
    /// when the pointer is null. Placement uses the actor's waypoint position plus Offset, not the
    /// actor's transform.
    /// </summary>
    public Transform MarkActor(Actor act, Transform pointer)
    {
        if (pointer == null)
        {
            GameObject icon = Instantiate(SpritePrefab, act.CurrentWaypoint.Position + (Vector2)Offset, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
            return icon.transform;
        }
        pointer.position = act.CurrentWaypoint.Position + (Vector2)Offset;
        pointer.gameObject.SetActive(true);
        return pointer;
    }
    public void ClearPointers()
    {
        // References are set to null after destruction so that MarkActor creates fresh sprites
        // next time.
        if (LeftPointer != null)
        {
            Destroy(LeftPointer.gameObject);
            LeftPointer = null;
        }
        if (CenterPointer != null)
        {
            Destroy(CenterPointer.gameObject);
            CenterPointer = null;
        }
        if (RightPointer != null)
        {
            Destroy(RightPointer.gameObject);
            RightPointer = null;
        }
    }
    public void ClearAllData()
    {
        Targets.Clear();
        ClearPointers();
    }
}
