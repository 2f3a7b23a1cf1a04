/*
 * Spawns waves of enemies at nav mesh waypoints on turns it computes itself. Initialize must run
 * first, since it resolves each configured waypoint name and stores the battle that spawning and
 * the free-waypoint search both use. ShouldSpawn and TurnsTillNextSpawn count from
 * FirstSpawnTurnCount in steps of RespawnInterval. SpawnReinforcements places one enemy per entry,
 * counts the wave, and goes inactive after WaveCount waves. A child's health reaching zero also
 * deactivates the portal, while a respawn event resets the wave count, reactivates the portal and
 * forwards the event to its children.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

public class ReinforcementsPortalSystemHub : SystemHubBase {
	[HideInInspector]
	public BattleSystemHub BattleArena;
    public List<ReinforcementInfo> EnemiesToSpawn = new List<ReinforcementInfo>();
    public int FirstSpawnTurnCount;

    public int WaveCount = 1;
    public int RespawnInterval;

    public bool Active = true;

    private int CurrentWave;

	public void Initialize(BattleSystemHub battle) {
		for (int i = 0; i < EnemiesToSpawn.Count; i++) {
			EnemiesToSpawn[i].Waypoint = battle.NavMesh.GetWaypointByName(EnemiesToSpawn[i].WaypointName);
		}
		BattleArena = battle;
	}

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<RespawnStartsEvent>(OnRespawn);
		this.SubscribeAsChild<HealthChangesEvent>(OnHealthChange, this);
	}

    private void OnHealthChange(EventContextBase context) {
		HealthChangesContext healthChangeContext = context as HealthChangesContext;
		if (healthChangeContext.CurrentHealth <= 0) {
			Active = false;
		}
	}

    private void OnRespawn(EventContextBase context) {
		CurrentWave = 0;
		Active = true;
        this.NotifyChildren<RespawnStartsEvent>(context);
    }

    /// <summary>
    /// takenWaypoints is the caller's own list and grows with each placement, so later enemies in
    /// the same wave avoid earlier spots. When no free waypoint is reachable, the enemy goes on its
    /// configured waypoint even if that spot is taken.
    /// </summary>
    public void SpawnReinforcements(List<NavigationMesh2D.Waypoint> takenWaypoints) {

        for (int i = 0; i < EnemiesToSpawn.Count; i++) {
            NavigationMesh2D.Waypoint targetWaypoint = FindClosestFree(EnemiesToSpawn[i].Waypoint, takenWaypoints);
            if (targetWaypoint == null) {
                targetWaypoint = EnemiesToSpawn[i].Waypoint;
            }
            takenWaypoints.Add(targetWaypoint);
            EnemyActor reinforcement = GameObject.Instantiate(EnemiesToSpawn[i].EnemyPrefab, targetWaypoint.Position, Quaternion.identity, BattleArena.EnemyParent.transform) as EnemyActor;
			reinforcement.SpawningPortal = this;
			// ListIndex records which entry in EnemiesToSpawn this enemy came from.
			reinforcement.ListIndex = i;

            SkeletonAnimation anim = reinforcement.GetComponentInChildren<SkeletonAnimation>();
            if (anim != null) {
                StartCoroutine(ShowReinforced(anim));
            }
            reinforcement.CurrentWaypoint = targetWaypoint;
			reinforcement.BattleArena = BattleArena;
			BattleArena.ActorManager.Actors.Add(new BattleArenaActorManager.ActorStartPos {
				Act = reinforcement,		
				WaypointName = string.Empty,		
				Default = false,
			});
        }
        CurrentWave++;
        if (CurrentWave >= WaveCount) {
            Active = false;
        }
    }

    /// <summary>
    /// The last added waypoint is checked first, so links are explored depth-first and the result
    /// is the first free waypoint reached, which can be farther away than another free one. Start
    /// itself is returned when it is free, and null comes back when every reachable waypoint is
    /// taken.
    /// </summary>
    public NavigationMesh2D.Waypoint FindClosestFree(NavigationMesh2D.Waypoint start, List<NavigationMesh2D.Waypoint> takenWaypoints) {
        List<NavigationMesh2D.Waypoint> waypoints = BattleArena.NavMesh.NavMeshPoints;
        List<NavigationMesh2D.Waypoint> visitedWaypoints = new List<NavigationMesh2D.Waypoint>();
        List<NavigationMesh2D.Waypoint> waypointsToCheck = new List<NavigationMesh2D.Waypoint>();
        waypointsToCheck.Add(start);

        while (waypointsToCheck.Count > 0) {
            NavigationMesh2D.Waypoint current = waypointsToCheck[waypointsToCheck.Count - 1];
            visitedWaypoints.Add(current);
            waypointsToCheck.RemoveAt(waypointsToCheck.Count - 1);

            if (!takenWaypoints.Contains(current)) {
                return current;
            }

            for (int i = 0; i < current.Links.Count; i++) {
                if (!visitedWaypoints.Contains(current.Links[i].Other(current))) {
                    waypointsToCheck.Add(current.Links[i].Other(current));
                }
            }
        }
        return null;
    }

    public int TurnsTillNextSpawn(int currentTurn) {
        int turnDifference;

        if (currentTurn < FirstSpawnTurnCount) {
            turnDifference = FirstSpawnTurnCount - currentTurn;
        } else {
            turnDifference = currentTurn - FirstSpawnTurnCount;
            // An interval of zero or less means there is no repeat after the first spawn turn, and
            // this is reported as -1.
            if (RespawnInterval <= 0) {
                return -1;
            }
            // The loop works as a modulo. With FirstSpawnTurnCount 3 and RespawnInterval 4, turn 9
            // gives a difference of 6, which reduces to 2, so 2 turns remain. Turn 11 reduces to 0
            // and gives the full 4, and turn 1, before the first spawn, simply gives 2.
            for (; turnDifference >= RespawnInterval; turnDifference -= RespawnInterval) {; }
            turnDifference = RespawnInterval - turnDifference;
        }

        return turnDifference;
    }

    public bool ShouldSpawn(int currentTurn) {
        if (currentTurn < FirstSpawnTurnCount || !Active) {
            return false;
        }
        int turnDifference = currentTurn - FirstSpawnTurnCount;
        // The first spawn turn always fires while the portal is active, even with no interval.
        // With FirstSpawnTurnCount 3 and RespawnInterval 4, turns 3, 7 and 11 return true.
        if (turnDifference == 0) {
            return true;
        }
        if (RespawnInterval <= 0) {
            return false;
        }
        return ((turnDifference % RespawnInterval) == 0);
    }

    public IEnumerator ShowReinforced(SkeletonAnimation anim) {
        float alpha = 0;
        // Alpha rises by twice the fixed step on each fixed update, so with a step of 0.02 it
        // gains 0.04 per step and reaches 1 after 25 steps. The final line pins alpha at exactly
        // 1, since the loop exits before writing a value of 1 or more.
        while (alpha < 1f) {
            anim.Skeleton.A = alpha;
            yield return new WaitForFixedUpdate();
            alpha += Timeline.fixedDeltaTime * 2;
        }
        anim.Skeleton.A = 1f;
    }

    [System.Serializable]
    public class ReinforcementInfo {
        public EnemyActor EnemyPrefab;
        public string WaypointName;
        [HideInInspector]
        public NavigationMesh2D.Waypoint Waypoint;
    }

}
