using UnityEngine;

/// <summary>
/// Carries the state machine's current and previous state arrays (the arrays themselves, not copies).
/// </summary>
public class PlayerStateChangesContext : EventContextBase
{
    public PlayerStateChangesContext(MyBehaviour source, PlayerStateSystemHub.StateNames[] currentState, PlayerStateSystemHub.StateNames[] previousState) : base(source)
    {
        CurrentState = currentState;
        PreviousState = previousState;
    }

    public PlayerStateSystemHub.StateNames[] CurrentState;
    public PlayerStateSystemHub.StateNames[] PreviousState;
}
