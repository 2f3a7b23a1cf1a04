/*
 * Mite enemy that cannot use cover or be bloodsucked, and whose special action is a jump to a
 * named waypoint. OnSpecialAction turns the mite toward that waypoint, raises MiteJumpStartEvent
 * and marks the mite busy. When MiteJumpEndEvent arrives, OnMiteJumpEnd either ends the turn or
 * moves on to the next instruction. GetActionName builds a label from the queued instructions.
 */
using UnityEngine;

public class MiteActor : EnemyActor {

    [Header("Mite specific")]
    public int LeapDistance = 4;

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

    protected override void SubscribeForEvents() {
        base.SubscribeForEvents();
        Subscribe<MiteJumpEndEvent>(OnMiteJumpEnd);
    }

    /// <summary>
    /// Runs when the jump finishes. Once CurrentInstruction has passed the end of Instructions, the
    /// turn ends with no AP and the arena facing is restored; otherwise the next instruction
    /// starts.
    /// </summary>
    private void OnMiteJumpEnd(EventContextBase context)
    {
        if (CurrentInstruction >= Instructions.Count)
        {
            PerformingAction = false;
            CurrentAp = 0;
            SetArenaFacing();
        }
        else
        {
            CurrentInstruction++;
            FollowInstructions();
        }
    }

    public override void OnSpecialAction(AIInstruction instruction)
    {
        NavigationMesh2D.Waypoint type = BattleArena.NavMesh.GetWaypointByName(instruction.WaypointName,NavigationMesh2D.WaypointType.Regular);
        // A missing waypoint returns before PerformingAction is set, so no jump starts.
        if(type == null)
        {
            Debug.Log("HEEEY!!! SHIT IS GOING DOWN. MITE HAS NO TARGET TO JUMP IN SPECIAL INSTRUCTION.");
            return;
        }
        Vector2 temp = type.Position - (Vector2)transform.position;
        // A positive x offset means face right; an offset of exactly zero counts as left.
        if ((temp.x > 0 && !MovementController.FacingRight) || (temp.x <= 0 && MovementController.FacingRight))
        {
            MovementController.Flip();
        }
        Notify<MiteJumpStartEvent>(new MiteJumpEventContext(this, type, this));
        PerformingAction = true;
    }

    public override string GetActionName()
    {
        // Exactly Move followed by Melee or Special says whether a move comes first: a move target
        // more than 1 unit from the current waypoint counts as a move, e.g. (5,0) from (2,0) is 3
        // units, giving "Move and Bite".
        if (Instructions.Count == 2)
        {
            if(Instructions[0].Type == ActionTypes.Move)
            {
                NavigationMesh2D.Waypoint wayp = BattleArena.NavMesh.GetWaypointByName(Instructions[0].WaypointName);
                Vector2 target = wayp == null ? Instructions[0].Target : wayp.Position;

                if (Instructions[1].Type == ActionTypes.Melee)
                {
                    if(Vector2.Distance(target,CurrentWaypoint.Position) > 1)
                    {
                        return "Move and Bite";
                    }
                    return "Bite";
                }
                else if (Instructions[1].Type == ActionTypes.Special)
                {
                    if (Vector2.Distance(target, CurrentWaypoint.Position) > 1)
                    {
                        return "Move and Bite Jump";
                    }
                    return "Bite Jump";
                }
            }
        }
        // Otherwise the first Pass, Melee or Special instruction in order decides the label,
        // skipping moves.
        for (int i = 0; i < Instructions.Count; i++)
        {
            switch (Instructions[i].Type)
            {
                case ActionTypes.Pass:
                    return "Pass";
                case ActionTypes.Melee:
                    return "Bite";
                case ActionTypes.Special:
                    return "Bite Jump";
            }
        }
        return base.GetActionName();
    }
}
