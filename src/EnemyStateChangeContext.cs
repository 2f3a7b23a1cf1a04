/*
 * Event context carrying an enemy state machine state, stored as CurrentState.
 */
using UnityEngine;

public class EnemyStateChangeContext : EventContextBase
{
    public EnemyStateMachine.EnemyStates CurrentState;
    public EnemyStateChangeContext(MyBehaviour source, EnemyStateMachine.EnemyStates nuState) : base(source)
    {
        this.CurrentState = nuState;
    }
}
