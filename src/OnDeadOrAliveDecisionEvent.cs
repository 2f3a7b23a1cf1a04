using UnityEngine;

/// <summary>
/// Notification event that triggers when the Trial is interacted for revival.
/// </summary>
public class OnDeadOrAliveDecisionEvent : EventBase { }

/// <summary>
/// EventContext implementation <see cref="OnDeadOrAliveDecisionEvent"/>, used when the trial is interacted
/// and based on input of choice the animation.
/// </summary>
public class OnDeadOrAliveDecisionEventContext : EventContextBase
{
    public readonly bool IsAliveDecision;

    public OnDeadOrAliveDecisionEventContext(MyBehaviour eventSource, bool isAliveDecision) : base(eventSource)
    {
        // True means the alive choice, false the dead choice.
        IsAliveDecision = isAliveDecision;
    }
}
