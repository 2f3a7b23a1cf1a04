/*
 * Defines a melee skill asset that hits the enemies on one side of the user, up to two navigation
 * waypoints away. TargetSelect collects enemies on each side, picks a side from delta and spawns
 * indicator sprites over them. OnActivation copies that selection into Pending, and
 * AnimationCallbackActivation later damages and stuns the Pending actors and clears all
 * indicators. CanUseSkill repeats the side search to check that an enemy is in reach. Targets,
 * Pending and IndicatorSprites live on the asset between these calls, so the calls rely on this
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Those_Who_Dig", menuName = "Skills/Shovel")]
public class ThoseWhoDig : SkillBase
{
    [Header("Those Who Dig settings")]
    public int[] DamageBonus = new int[2] { 1, 2 };
    public int Range = 2;
    public Vector3 Offset = new Vector3(0, -1, 0);
    [ReadOnly]
    public Actor[] Targets;
    [ReadOnly]
    public Actor[] Pending;
    public GameObject SpritePrefab;
    public Dictionary<Actor, Transform> IndicatorSprites = new Dictionary<Actor, Transform>();

    public override int GetDamage(PlayerActor act)
    {
        int totalDMG = act.GetMeleeDamage();
        totalDMG += CurrentLevel == SkillLevel.LevelOne ? DamageBonus[0] : CurrentLevel == SkillLevel.LevelTwo ? DamageBonus[1] : 0;
        return totalDMG;
    }

    public override void OnSkillSelect()
    {
        base.OnSkillSelect();
        // The dictionary is recreated if missing before ClearAllData walks it.
        if (IndicatorSprites == null)
            IndicatorSprites = new Dictionary<Actor, Transform>();
        ClearAllData();
    }

    public override void OnSkillDeselect()
    {
        base.OnSkillDeselect();
        ClearAllData();
    }

    public override Actor[] TargetSelect(PlayerActor actor, float delta)
    {
        base.TargetSelect(actor, delta);

        List<Actor> left = new List<Actor>();
        List<Actor> right = new List<Actor>();

        for (int i = 0; i < actor.BattleArena.ActorManager.Actors.Count; ++i)
        {
            Actor act = actor.BattleArena.ActorManager[i];
            // Only living, targetable actors of another affiliation count; an actor reachable on
            // both sides is put on the left, which is checked first.
            if (actor.Affiliation == act.Affiliation || !act.Alive || act.NotTargetable)
                continue;
            NavigationMesh2D.Waypoint way = actor.BattleArena.ActorManager[i].CurrentWaypoint;
            if (CheckLeft(actor.CurrentWaypoint, way, 2))
            {
                left.Add(actor.BattleArena.ActorManager[i]);
            }
            else if (CheckRight(actor.CurrentWaypoint, way, 2))
            {
                right.Add(actor.BattleArena.ActorManager[i]);
            }
        }

        // A non-negative delta prefers the right side when it has enemies, otherwise left wins;
        // e.g. delta -1 with enemies on both sides selects left. With no enemies on either side,
        // Targets keeps its previous value.
        if (right.Count > 0 && delta >= 0)
        {
            Targets = right.ToArray();
        }
        else if (left.Count > 0)
        {
            Targets = left.ToArray();
        }
        else if (right.Count > 0)
        {
            Targets = right.ToArray();
        }
        MarkTargets();
        return Targets;
    }

    public override bool CanUseSkill(PlayerActor act)
    {
        List<Actor> left = new List<Actor>();
        List<Actor> right = new List<Actor>();
        for (int i = 0; i < act.BattleArena.ActorManager.Actors.Count; ++i)
        {
            Actor act2 = act.BattleArena.ActorManager[i];
            if (!act2.Alive || act2.Affiliation == act.Affiliation ||  act.BattleArena.ActorManager[i].NotTargetable)
                continue;
            NavigationMesh2D.Waypoint way = act.BattleArena.ActorManager[i].CurrentWaypoint;
            if (CheckLeft(act.CurrentWaypoint, way, 2))
            {
                left.Add(act.BattleArena.ActorManager[i]);
            }
            else if (CheckRight(act.CurrentWaypoint, way, 2))
            {
                right.Add(act.BattleArena.ActorManager[i]);
            }
        }

        // Searches by the same rules as TargetSelect but keeps both sides and changes no state.
        return base.CanUseSkill(act) && (left.Count > 0 || right.Count > 0);
    }

    public override void AnimationCallbackActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.AnimationCallbackActivation(pos, direction, control);
        int damage = control.GetMeleeDamage()
            + (CurrentLevel == SkillLevel.LevelOne ? DamageBonus[0] : DamageBonus[1]);
        // Damage goes to the actors captured in OnActivation, not to whatever Targets holds now;
        // each takes melee damage plus the level bonus and a stun of 1.
        if (Pending != null)
        {
            for (int i = 0; i < Pending.Length; ++i)
            {
                Pending[i].DealDamage(damage, pos, Ammo.DamageType.SkillMelee, BattleSystemHub.CurrentDamager.Player);
                Pending[i].SetStun(1);
            }
        }
        ClearAllData();
        control.WaitForStateChange();
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        Pending = Targets;
    }

    public void MarkTargets()
    {
        for (int i = 0; i < Targets.Length; ++i)
        {
            Actor act = Targets[i];
            // Actors that already have an indicator are skipped so repeated TargetSelect calls do
            // not stack sprites; a new sprite sits at the actor's position plus Offset.
            if (IndicatorSprites.ContainsKey(act))
                continue;

            GameObject obj = Instantiate(SpritePrefab, Targets[i].transform.position
                + Offset, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
            JumpingIndicator ind = obj.GetComponent<JumpingIndicator>();
            ind.TargetPosition = Targets[i].CurrentWaypoint.Position;
            IndicatorSprites.Add(act, obj.transform);
        }
    }
    /// <summary>
    /// Walks LeftKey links from actWay for at most count steps and returns true if way is one of
    /// them; with count 2 it finds the immediate left neighbour or the one beyond it. A negative
    /// LeftKey means no link that way and ends the walk.
    /// </summary>
    public bool CheckLeft(NavigationMesh2D.Waypoint actWay, NavigationMesh2D.Waypoint way, int count)
    {
        if (count == 0)
            return false;
        if (actWay.LeftKey >= 0)
        {
            if (way == actWay.Links[actWay.LeftKey].Other(actWay))
                return true;
            return CheckLeft(actWay.Links[actWay.LeftKey].Other(actWay), way, count - 1);
        }
        else
            return false;
    }

    /// <summary>
    /// Mirror of CheckLeft that follows RightKey links.
    /// </summary>
    public bool CheckRight(NavigationMesh2D.Waypoint actWay, NavigationMesh2D.Waypoint way, int count)
    {
        if (count == 0)
            return false;
        if (actWay.RightKey >= 0)
        {
            NavigationMesh2D.Waypoint next = actWay.Links[actWay.RightKey].Other(actWay);
            if (way == next)
                return true;
            return CheckRight(next, way, count - 1);
        }
        else
            return false;
    }

    /// <summary>
    /// Removes the indicators of all marked actors, including those that dropped out of Targets.
    /// </summary>
    public void ClearAllData()
    {
        if (Targets != null && Targets.Length > 0)
        {
            for (int i = 0; i < Targets.Length; ++i)
            {
                if (Targets[i] == null)
                    continue;
                Transform val;
                if (IndicatorSprites.TryGetValue(Targets[i], out val))
                {
                    IndicatorSprites.Remove(Targets[i]);
                    Destroy(val.gameObject);
                }
            }
            Targets = null;
        }
        foreach (Transform sprite in IndicatorSprites.Values)
            Destroy(sprite.gameObject);
        IndicatorSprites.Clear();
    }
}
