/*
 * Stuns a ranked set of nearby enemies. While aiming, TargetSelect picks in-range actors and
 * stores the choice in Targets. It keeps one marker sprite per chosen actor in IndicatorSprites,
 * creating markers for newcomers and destroying those of actors no longer chosen. Activation stuns
 * each stored target for 1, removes their markers and waits for a state change. TargetCount and
 * Radius are indexed by level: index 0 for level one and index 1 otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName = "Mosquito_with_Harmonica",menuName = "Skills/Harmonica")]
public class MosquitoWithHarmonica : SkillBase
{
    public Actor[] Targets;
    public GameObject SpritePrefab;
    [Header("Mosquito With Harmonica settings")]
    public Vector3 Offset = new Vector3(0f, -1f, 0f);
    public int[] TargetCount = new int[] { 3, 5 };
    public float[] Radius = new float[] { 14, 21 };
    /// <summary>
    /// Maps each marked actor to its marker transform, and after TargetSelect its keys match
    /// Targets exactly.
    /// </summary>
    public Dictionary<Actor, Transform> IndicatorSprites = new Dictionary<Actor, Transform>();

    public override void OnSkillSelect()
    {
        // Called when the skill is selected and applied to players battle state
        base.OnSkillSelect();
        // Recreated if missing so that the later ContainsKey and TryGetValue calls have a
        // dictionary to use.
        if (IndicatorSprites == null)
        {
            IndicatorSprites = new Dictionary<Actor, Transform>();
        }
        ClearAllData();
    }
    public override void OnSkillDeselect()
    {
        // Called when the skill is deselected
        base.OnSkillDeselect();
        ClearAllData();
    }

    public override Actor[] TargetSelect(PlayerActor actor, float delta)
    {
        base.TargetSelect(actor, delta);
        // Example at level two with 8 actors in range: the 5 with the lowest Rank are kept. With
        // only 2 actors in range, 2 are kept.
        int targetCount = CurrentLevel==SkillLevel.LevelOne? TargetCount[0] : TargetCount[1];
        List<Actor> targets = GetTargetsInRange(actor);
        targetCount = Mathf.Min(targetCount, targets.Count);
        Targets = new Actor[targetCount];
        for (int j = 0; j < targetCount; j++)
        {
            Targets[j] = targets[j];
            // Actors that drop out of the selection have their indicator removed after this loop.
            if (!IndicatorSprites.ContainsKey(Targets[j]))
            {
                GameObject icon = Instantiate(SpritePrefab, Targets[j].transform.position + Offset, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
                JumpingIndicator marker = icon.GetComponent<JumpingIndicator>();
                if (marker != null)
                {
                    marker.TargetPosition = Targets[j].transform.position + Offset;
                }
                IndicatorSprites.Add(Targets[j], icon.transform);
            }
        }
        // Stale keys are gathered first and removed afterwards, because removing from a Dictionary
        // while enumerating it throws.
        List<Actor> stale = new List<Actor>();
        foreach (KeyValuePair<Actor, Transform> pair in IndicatorSprites)
        {
            if (Array.IndexOf(Targets, pair.Key) < 0)
            {
                stale.Add(pair.Key);
            }
        }
        for (int k = 0; k < stale.Count; k++)
        {
            Destroy(IndicatorSprites[stale[k]].gameObject);
            IndicatorSprites.Remove(stale[k]);
        }
        return Targets;
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        for (int j = 0; j < Targets.Length; j++)
        {
            Targets[j].SetStun(1);
        }
        ClearAllData();
        control.WaitForStateChange();
    }

    public override bool CanUseSkill(PlayerActor act)
    {
        List<Actor> targets = GetTargetsInRange(act);
        // The skill is usable only when at least one valid enemy is in range.
        bool flag = base.CanUseSkill(act) && targets.Count > 0;
        return flag;
    }
    public List<Actor> GetTargetsInRange(PlayerActor actor)
    {
        float radius = CurrentLevel==SkillLevel.LevelOne? Radius[0] : Radius[1];
        List<Actor> targets = new List<Actor>();
        for (int i = 0; i < actor.BattleArena.ActorManager.Actors.Count; i++)
        {
            // Player-affiliated, wild-animal, dead and untargetable actors are never candidates.
            if (actor.BattleArena.ActorManager[i].Affiliation == Actor.Factions.Player 
                || actor.BattleArena.ActorManager[i].Affiliation == Actor.Factions.WildAnimals 
                || !actor.BattleArena.ActorManager[i].Alive
                || actor.BattleArena.ActorManager[i].NotTargetable)
            {
                continue;
            }               
            // Distance is measured in 2D after dropping z, and an actor exactly at the radius is
            // excluded.
            float num = ((Vector2)(actor.transform.position - actor.BattleArena.ActorManager[i].transform.position)).magnitude;                
            if (num < radius)
            {
                targets.Add(actor.BattleArena.ActorManager[i]);
            }
        }
        targets.Sort(CompareActorsWithRank);
        return targets;
    }    
    public void ClearAllData()
    {
        // Only markers for actors listed in Targets are destroyed, and Targets is then set to
        // null. A null or empty Targets leaves everything as it is.
        if (Targets != null && Targets.Length > 0)
        {
            for (int i = 0; i < Targets.Length; i++)
            {
                if (Targets[i] == null)
                {
                    continue;
                }
                Transform val;
                if (IndicatorSprites.TryGetValue(Targets[i], out val))
                {
                    IndicatorSprites.Remove(Targets[i]);
                    Destroy(val.gameObject);
                }
            }
            Targets = null;
        }
    }
    public int CompareActorsWithRank(Actor fst, Actor snd)
    {
        // Orders by ascending Rank. Equal ranks compare as 0, and List.Sort does not keep their
        // original order.
        if (fst.Rank < snd.Rank)
        {
            return -1;
        }
        if (fst.Rank == snd.Rank)
        {
            return 0;
        }
        return 1;
    }
}
