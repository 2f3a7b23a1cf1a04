/*
 * Implements a skill that places a bounty on one enemy within range of the player. CanUseSkill and
 * TargetSelect both measure range as the distance between the two actors' current waypoint
 * positions, and count only living, targetable actors of another faction. TargetSelect builds the
 * candidate list once per selection, then cycles the pick with input and keeps the marker over it.
 * OnActivation applies the bounty and a coin effect to the pick.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "For_a_few_dollars", menuName = "Skills/Bounty")]
public class ForAFewDollars : SkillBase {
    [Header("For a few dollars more")]
    public float[] Range = new float[] { 20, 10000};
    public GameObject SpritePrefab;
    public Transform CoinEffectPrefab;
    public Actor SelectedTarget;
    public JumpingIndicator Marker;
    public List<Actor> Candidates;
    public Vector3 Offset;

    private float CurrentRange { get {
            // Range is indexed by level: NotLearned has range 0, so no enemy ever qualifies.
            return CurrentLevel == SkillLevel.NotLearned ? 0: (CurrentLevel == SkillLevel.LevelOne ? Range[0] : Range[1]);
    } }

    public override void OnSkillSelect()
    {
        base.OnSkillSelect();
        SelectedTarget = null;
        // Nulling Candidates makes the next TargetSelect call rebuild the list.
        Candidates = null;
    }

    public override void OnSkillDeselect()
    {
        base.OnSkillDeselect();
        SelectedTarget = null;
        if (Marker != null)
            Destroy(Marker.gameObject);
    }

    public override bool CanUseSkill(PlayerActor act)
    {
        bool ret = base.CanUseSkill(act);
        for (int i = 0; i < act.BattleArena.ActorManager.Actors.Count; i++)
        {
            Actor curr = act.BattleArena.ActorManager[i];
            if (curr.Affiliation == act.Affiliation || !curr.Alive || act.BattleArena.ActorManager[i].NotTargetable)
                continue;
            // The distance must be strictly below the range.
            if ((curr.CurrentWaypoint.Position - act.CurrentWaypoint.Position).magnitude < CurrentRange)
                return ret;
        }

        return false;
    }

    public override Actor[] TargetSelect(PlayerActor actor, float delta)
    {
        base.TargetSelect(actor, delta);

        // Candidates keep the actor manager's order. The first one becomes the initial pick, and
        // the marker is created or moved onto it.
        if(Candidates == null)
        {
            Candidates = new List<Actor>();
            for (int i = 0; i < actor.BattleArena.ActorManager.Actors.Count; i++)
            {
                Actor curr = actor.BattleArena.ActorManager[i];

                if (curr.Affiliation == actor.Affiliation || !curr.Alive || curr.NotTargetable)
                    continue;

                if ((actor.CurrentWaypoint.Position - curr.CurrentWaypoint.Position).magnitude < CurrentRange)
                {
                    Candidates.Add(curr);
                }
            }

            if(Candidates.Count > 0)
            {
                SelectedTarget = Candidates[0];
                if(Marker == null)
                {
                    GameObject obj = Instantiate(SpritePrefab, SelectedTarget.transform.position + Offset, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
                    Marker = obj.GetComponent<JumpingIndicator>();
                    Marker.TargetPosition = SelectedTarget.transform.position + Offset;
                }
                else
                {
                    Marker.TargetPosition = SelectedTarget.transform.position + Offset;
                }
            }
        }

        // Input cycles with wrap-around. E.g. with 3 candidates at index 2, delta 0.5 gives 3,
        // which wraps to 0; delta -0.5 at index 0 wraps to 2.
        if(Candidates.Count > 0)
        {
            int index = Candidates.IndexOf(SelectedTarget);
            if (delta > 0.1f)
                index ++;
            if (delta < -0.1f)
                index--;
            if (index < 0)
                index = Candidates.Count - 1;
            if (index >= Candidates.Count)
                index = 0;
            SelectedTarget = Candidates[index];
            Marker.TargetPosition = SelectedTarget.transform.position + Offset;
            return new Actor[] { SelectedTarget };
        }
        // With no enemy in range, nothing is targeted.
        return null;
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        if(SelectedTarget != null)
        {
            SelectedTarget.AddBounty();
            Transform filter = Instantiate(CoinEffectPrefab, SelectedTarget.transform.position, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
            DestroyOnAnimationComplete des = filter.GetComponent<DestroyOnAnimationComplete>();
            // The effect plays only if it carries DestroyOnAnimationComplete.
            if(des != null)
                des.Play();           
        }
        // Called even when no target was picked.
        control.WaitForStateChange();
    }
}
