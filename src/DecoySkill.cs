/*
 * Implements a skill that places a decoy on a waypoint chosen by walking a cursor across the
 * navigation mesh. OnSkillSelect spawns the decoy prefab for the current level, hidden. TargetSpot
 * seeds a path with the actor's waypoint and one neighbour, then extends or backtracks it with
 * directional input, moving the marker and the shown decoy to the path's end. OnActivation
 * registers the decoy with the arena's actor manager and deploys it at that end waypoint, after
 * which OnSkillDeselect no longer destroys it.
 */
using System.Collections.Generic;
using UnityEngine;
using static NavigationMesh2D;


[CreateAssetMenu(fileName = "StrawmanSkill", menuName = "Skills/Decoy")]
public class DecoySkill : SkillBase
{
    [Header("Decoy Skill")]
    public GameObject[] DecoyPrefab = new GameObject[2];
    public GameObject SpritePrefab;
    public Vector2 Offset = new Vector3(0, 1);
    public JumpingIndicator Marker;

    /// <summary>
    /// Cursor trail starting at the actor's waypoint; the last entry is the current choice.
    /// </summary>
    public List<NavigationMesh2D.Waypoint> PathToTarget;
    public BattleSystemHub LastBattle;
    public DecoyActor PlaceHolder;

    /// <summary>
    /// Indexes from the end: this[0] is the cursor and this[1] the previous step. E.g. with 3
    /// entries this[0] is PathToTarget[2], and any i at or past Count gives null.
    /// </summary>
    public NavigationMesh2D.Waypoint this[int i]
    {
        get
        {
            if (i >= PathToTarget.Count)
                return null;
            return PathToTarget[PathToTarget.Count - 1 - i];
        }
    }

    public override void OnSkillSelect()
    {
        base.OnSkillSelect();

        if (PathToTarget == null)
            PathToTarget = new List<Waypoint>();
        else
            PathToTarget.Clear();

        // LevelOne uses DecoyPrefab[0]; every other level uses [1].
        GameObject prefab = CurrentLevel == SkillLevel.LevelOne ? DecoyPrefab[0] : DecoyPrefab[1];
        GameObject spawned = Instantiate(prefab, Vector3.zero, Quaternion.identity, null);
        PlaceHolder = spawned.GetComponentInChildren<DecoyActor>();
        PlaceHolder.SetBeforeDeploy();

        // The path was just cleared, so the decoy always starts hidden.
        if (PathToTarget.Count == 0)
            PlaceHolder.gameObject.SetActive(false);
    }

    public override void OnSkillDeselect()
    {
        base.OnSkillDeselect();
        PathToTarget.Clear();
        if (Marker != null)
        {
            Destroy(Marker.gameObject);
            Marker = null;
        }

        if (PlaceHolder != null)
            GameObject.Destroy(PlaceHolder.gameObject);
    }

    public override NavigationMesh2D.Waypoint[] TargetSpot(PlayerActor actor, Vector2 delta)
    {
        LastBattle = actor.BattleArena;
        List<NavigationMesh2D.Waypoint> taken = LastBattle.GetBlockingWaypoints(actor);

        if (PathToTarget.Count == 0)
        {
            SetStartPoint(actor);
        }
        else
        {
            // Caps the path length, counting the actor's own waypoint. E.g. MoveSpeed 3 allows six
            // entries.
            int maxValidCount = actor.MoveSpeed*2;
            NavigationMesh2D.Waypoint newTarget = null;
            // Horizontal input wins over vertical input when both exceed 0.1.
            if (Mathf.Abs(delta.x) > 0.1f)
            {
                if (delta.x > 0 && this[0].RightKey >= 0)
                    newTarget = this[0].Links[this[0].RightKey].Other(this[0]);
                else if(this[0].LeftKey >= 0)
                    newTarget = this[0].Links[this[0].LeftKey].Other(this[0]);
            }
            else if (Mathf.Abs(delta.y) > 0.1f)
            {
                if (delta.y > 0 && this[0].UpKey >= 0)
                    newTarget = this[0].Links[this[0].UpKey].Other(this[0]);
                else if (this[0].DownKey >= 0)
                    newTarget = this[0].Links[this[0].DownKey].Other(this[0]);
            }

            if (newTarget != null)
            {
                // Stepping onto the previous cursor position undoes the last step instead of
                // appending.
                if (this[1] != null && newTarget == this[1])
                    PathToTarget.Remove(this[0]);
                else if (PathToTarget.Count < maxValidCount && !taken.Contains(newTarget))
                    PathToTarget.Add(newTarget);
            }
        }

        Marker.TargetPosition = this[0].Position + Offset;
        // The decoy shows only after the cursor has left the actor's waypoint; backtracking to a
        // single entry hides it again.
        if (PathToTarget.Count > 1)
        {
            PlaceHolder.transform.position = this[0].Position;
            PlaceHolder.gameObject.SetActive(true);
        }
        else
        {
            PlaceHolder.gameObject.SetActive(false);
        }
        return new NavigationMesh2D.Waypoint[] { this[0] };
    }

    /// <summary>
    /// Rejects a waypoint that holds a living targetable actor, an unbroken barrel or a live cover,
    /// then defers to the base check.
    /// </summary>
    public override bool ValidTarget(Waypoint way, PlayerActor act)
    {
        for (int i = 0; i < act.BattleArena.ActorManager.Actors.Count; i++)
        {
            if (!act.BattleArena.ActorManager[i].Alive || act.BattleArena.ActorManager[i].NotTargetable)
                continue;

            if (act.BattleArena.ActorManager[i].CurrentWaypoint ==  way)
            {
                return false;
            }
        }

        for (int i = 0; i < act.BattleArena.Barrels.Count; i++)
        {
            if (act.BattleArena.Barrels[i].SetBroken)
                continue;
            if (act.BattleArena.Barrels[i].Waypoint == way)
                return false;
        }

        for (int i = 0; i < act.BattleArena.Covers.Count; i++)
        {
            if (!act.BattleArena.Covers[i].Alive)
                continue;
            if (act.BattleArena.Covers[i].Waypoint == way)
                return false;
        }
        return base.ValidTarget(way, act);
    }
    public override bool ValidTarget(PlayerActor act)
    {
        if (this[0] == null)
            return false;
        return ValidTarget(this[0], act);
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        // From here the decoy belongs to the arena: it is parented under the enemy objects and
        // added to the actor list.
        PlaceHolder.transform.parent = LastBattle.EnemyParent.transform;

        PlaceHolder.BattleArena = LastBattle;
        PlaceHolder.CurrentWaypoint = this[0];

        LastBattle.ActorManager.Actors.Add(new BattleArenaActorManager.ActorStartPos()
        {
            Act = PlaceHolder,
            WaypointName = string.Empty,
            Default = false
        });
        PlaceHolder.Deploy();
        // The value returned by EndSkillOnAnimationComplete is stored as the decoy's OnDeploy.
        PlaceHolder.OnDeploy = control.EndSkillOnAnimationComplete();
        // Clearing the reference stops OnSkillDeselect from destroying the deployed decoy.
        PlaceHolder = null;
    }

    public void SetStartPoint(PlayerActor act)
    {
        if (Marker == null)
        {
            GameObject obj = Instantiate(SpritePrefab, Vector2.zero, Quaternion.Euler(0, 0, 0), MasksHolder.Instance.DynamicObjectsParent.transform);
            Marker = obj.GetComponent<JumpingIndicator>();
        }

        // Seeds the path with the actor's waypoint and one neighbour, preferring right, then left,
        // then the first link, so this[0] starts next to the actor.
        NavigationMesh2D.Waypoint start = act.CurrentWaypoint;
        PathToTarget.Add(start);
        if (start.RightKey >= 0)
            PathToTarget.Add(start.Links[start.RightKey].Other(start));
        else if(start.LeftKey >= 0)
            PathToTarget.Add(start.Links[start.LeftKey].Other(start));
        else
            PathToTarget.Add(start.Links[0].Other(start));
    }
}
