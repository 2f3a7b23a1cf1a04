using UnityEngine;

/// <summary>
/// Names the skill slot chosen; SkillInfo is filled in by the SkillControl that owns the slot.
/// </summary>
public class ActionSkillEventContext : EventContextBase
{
    public ActionSkillEventContext(MyBehaviour source, TurnBasedControlComponent.ActionType actionType) : base(source)
    {
        ActionType = actionType;
    }

    public TurnBasedControlComponent.ActionType ActionType;
    public SkillBase SkillInfo;
}
