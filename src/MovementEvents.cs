/*
 * Event payloads and event keys for enemy movement. Context classes carry data to handlers, and
 * the empty classes serve as the type keys passed to Subscribe and Notify.
 */
using UnityEngine;
using NavigationMesh2D;

#region Context
/// <summary>
/// A null ladder means the sender is letting go of its ladder.
/// </summary>
public class LadderEventContext : EventContextBase
{
    public LadderSystemHub LadderUsed;
    public LadderEventContext(MyBehaviour emitter, LadderSystemHub ladder) : base(emitter)
    {
        LadderUsed = ladder;
    }
}

public class FacingChangesContext : EventContextBase
{
    public bool FacingRight;

    public FacingChangesContext(MyBehaviour emitter, bool facingRight) : base(emitter)
    {
        FacingRight = facingRight;
    }
}

/// <summary>
/// Values ±1 mean climbing up or down, and ±2 mean the top or bottom threshold has been passed.
/// </summary>
public class LadderMovementEventContext : EventContextBase
{
    public int LadderMovementState;
    public LadderMovementEventContext(MyBehaviour emitter, int ladderState) : base(emitter)
    {
        LadderMovementState = ladderState;
    }
}

/// <summary>
/// The waypoint the mite jump lands on.
/// </summary>
public class MiteJumpEventContext : EventContextBase
{
    public Waypoint TargetWaypoint;
    public MiteJumpEventContext(MyBehaviour emitter, Waypoint waypoint) : base(emitter)
    {
        TargetWaypoint = waypoint;
    }
}

#endregion

#region Event Class

public class LadderClimbEvent : EventRecieverBase
{
}

public class EnemyInteractsWithLadderEvent : EventRecieverBase
{
}

public class FacingChangesEvent : EventRecieverBase
{
}

public class LadderMovementUpdateEvent : EventRecieverBase
{
}

public class MiteJumpStartEvent : EventRecieverBase
{
}

public class MiteJumpEndEvent : EventRecieverBase
{
}

#endregion
