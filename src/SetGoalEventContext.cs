/*
 * Event context carrying one integer GoalIndex supplied by the caller.
 */
using UnityEngine;

public class SetGoalEventContext : EventContextBase
{
    public int GoalIndex;
    
    public SetGoalEventContext(MyBehaviour source, int goal) : base(source)
    {
        GoalIndex = goal;
    }
}
