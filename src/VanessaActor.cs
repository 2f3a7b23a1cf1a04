/*
 * Boss actor with two special actions. BossSpecial1 picks up to three sky-strike waypoints near
 * the instruction's target and raises a trigger event. BossSpecial2 turns the actor one way and
 * raises a fan-of-knives event. When the sky-strike release event arrives, each chosen waypoint
 * gets a knife indicator registered with the arena for one turn, the target list is cleared, and
 * the actor resumes after half a second. SpawnSkyStrike later turns a registered indicator into a
 * knife through a spawn event, destroying its icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using static NavigationMesh2D;

public class VanessaActor : FlyerActor
{
    [Header("Vanessa properties")]
    public JumpingIndicator KnifeIndicatorPrefab;
    public List<Waypoint> SkyStrikeTargets;

    public List<Waypoint> BossTableWaypoints;

    public override void Start()    {
        base.Start();
        // The target list starts empty, so targets come only from SolveSkyStrikeTargets.
        SkyStrikeTargets = new List<Waypoint>();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<SkyStrikeReleaseEvent>(OnSkyStrike, false);
    }

    private void OnSkyStrike(EventContextBase context)
    {
        // One indicator per target: each keeps its owner, icon and waypoint and is registered with
        // TurnsLeft set to 1.
        for (int i = 0; i < SkyStrikeTargets.Count; i++) {
            var indicator = new BattleSystemHub.FallingKnifeInfo();
            indicator.Owner = this;
            var icon = Instantiate(KnifeIndicatorPrefab, SkyStrikeTargets[i].Position, Quaternion.identity, BattleArena.Icons.IconParent);
            icon.TargetPosition = SkyStrikeTargets[i].Position;
            indicator.Icon = icon;
            indicator.TurnsLeft = 1;
            indicator.Way = SkyStrikeTargets[i];
            BattleArena.RegisterSkystrike(indicator);
        }

        // Clearing here means a second release with no new SolveSkyStrikeTargets call registers
        // nothing.
        SkyStrikeTargets.Clear();
        StartCoroutine(ContinueAfterTime(0.5f));
    }

    public override void OnBossSpecialAction(EnemyActor.AIInstruction instruction)
    {
        base.OnBossSpecialAction(instruction);

		switch (instruction.Type) {
			case EnemyActor.ActionTypes.BossSpecial1:
				// PerformingAction stays true until ContinueAfterTime clears it after the release,
				// or until target solving fails.
				this.PerformingAction = true;
				SolveSkyStrikeTargets (instruction);
				this.Notify<SkyStrikeTriggerEvent> (new EventContextBase (this));
				break;
			case EnemyActor.ActionTypes.BossSpecial2:
				this.PerformingAction = true;
				SetFacing (false);
				this.Notify<FanOfKnivesTriggerEvent> (new EventContextBase (this));
				break;
		}
    }

    public void SolveSkyStrikeTargets (EnemyActor.AIInstruction instruct)
    {
        // The boss-table waypoints are resolved once and cached; an empty result is rebuilt on the
        // next call.
        if (BossTableWaypoints == null || BossTableWaypoints.Count == 0)
            BossTableWaypoints = GetBossTableWays();

        var targetWay = BattleArena.NavMesh.GetClosestWaypoint(instruct.Target, WaypointType.Regular);
        if (targetWay == null)
        {
            Debug.Log("Problem Skystriking.");
            PerformingAction = false;
            return;
        }

        List<Waypoint> found = new List<Waypoint>();
        List<Waypoint> discovered = new List<Waypoint>();

        Queue<Waypoint> toSearch = new Queue<Waypoint>();
        toSearch.Enqueue(targetWay);


        // Breadth-first search outward from the target waypoint, stopping once five boss-table
        // waypoints are collected. A waypoint can be queued more than once before it is dequeued,
        // so repeats are skipped when dequeued.
        while(toSearch.Count > 0 && found.Count < 5)
        {
            var current = toSearch.Dequeue();
            if (discovered.Contains(current))
                continue;
            discovered.Add(current);

            if (BossTableWaypoints.Contains(current))
            {
                found.Add(current);
            }

            for (int i = 0; i < current.Links.Count; i++)
            {
                var other = current.Links[i].Other(current);
                if (discovered.Contains(other))
                    continue;

                toSearch.Enqueue(other);
            }           
        }

        SkyStrikeTargets.Clear();
        // With fewer than four candidates all of them are used, so two found give two targets.
        // With four or five found, exactly three are chosen below.
        if (found.Count < 4)
        {
            SkyStrikeTargets.AddRange(found);
        }
        else
        {
            // The waypoint closest to the target comes first when it is itself a boss-table
            // waypoint.
            if (found.Contains(targetWay)) {
                SkyStrikeTargets.Add(targetWay);
                found.Remove(targetWay);
            }

            // Next, waypoints whose names match a cover's Left or Right name are taken in cover
            // order. Returning on reaching three skips the random fill.
            for (int i = 0; i < BattleArena.Covers.Count; i++)
            {
                var cover = BattleArena.Covers[i];
                for (int k = 0; k < found.Count; k++)
                {
                    if (string.Compare(found[k].Name, cover.Left) == 0)
                    {
                        SkyStrikeTargets.Add(found[k]);
                        if (SkyStrikeTargets.Count >= 3)
                            return; // Done
                        found.RemoveAt(k);
                        // Decrementing k after RemoveAt keeps the loop on the element that shifted
                        // into this slot.
                        k--;
                        continue;
                    }

                    if (string.Compare(found[k].Name, cover.Right) == 0)
                    {
                        SkyStrikeTargets.Add(found[k]);
                        if (SkyStrikeTargets.Count >= 3)
                            return; // Done
                        found.RemoveAt(k);
                        k--;
                        continue;
                    }
                }

            }

            // Remaining slots are filled at random from unused candidates. Random.Range with int
            // arguments excludes the upper bound, so each index is valid.
            while (SkyStrikeTargets.Count < 3 && found.Count > 0) {
                var randomView = UnityEngine.Random.Range (0, found.Count);
                SkyStrikeTargets.Add (found [randomView]);
                found.RemoveAt (randomView);
            }

        }

    }

    public ThrowableKnife SpawnSkyStrike(BattleSystemHub.FallingKnifeInfo info)
    {
        // The icon is destroyed before the spawn event, and ctx.Knife is read after it, so a spawn
        // handler has to set the knife.
        SkyStrikeEventContext ctx = new SkyStrikeEventContext(this, info);
        Destroy(info.Icon.gameObject);
        Notify<SkyStrikeSpawnEvent>(ctx);
        ctx.Knife.Battle = this.BattleArena;
        return ctx.Knife;
    }
   
    public List<Waypoint> GetBossTableWays()
    {
        var result = new List<Waypoint>();
        // Origin points whose names match no waypoint in the mesh are skipped, so the result can
        // be shorter than the table.
        for (int i = 0; i < BattleArena.BossActionsTable.OriginPoints.Count; i++)
        {
            var found = BattleArena.NavMesh.GetWaypointByName(BattleArena.BossActionsTable.OriginPoints[i].WaypointName);
            if (found != null)
                result.Add(found);
        }

        return result;
    }

    public IEnumerator ContinueAfterTime(float time)
    {
        yield return Timeline.WaitForSeconds(time);
        PerformingAction = false;
        // Once every instruction has been used, action points are zeroed so no refocus happens.
        // Otherwise any remaining points hand control back through RefocusActor.
        if (Instructions.Count <= CurrentInstruction)
            CurrentAp = 0;
        if ( CurrentAp > 0)
            BattleArena.RefocusActor(ContinueActionOnRefocus);
    }
}
