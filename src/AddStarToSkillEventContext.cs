using UnityEngine;

/// <summary>
/// Asks SkillManager to add a star to Skill; with no skill it is looked up from Path and SkillOrder.
/// </summary>
public class AddStarToSkillEventContext : EventContextBase
{
    public AddStarToSkillEventContext(MyBehaviour source, SkillBase skill) : base(source)
    {
        Skill = skill;
    }

    public SkillBase Skill;
    public SkillControl.SkillPath Path;
    public int SkillOrder;
}
