using GALDEVIO;
using GALDEVIO.UI;
using UnityEngine;
/// <summary>
/// Event raised when requesting to indicate which skills are enabled to view, on the skill-tree screen.
/// </summary>
public class SkillEnabledInGuiEvent : EventBase
{

}

/// <summary>
/// Event raised to learn all skills from the start
/// </summary>
public class LearnAllCurrentSkillsEvent : EventBase
{

}

/// <summary>
/// Event raised to learn a given skill
/// </summary>
public class SkillLearnedEvent : EventBase
{

}

/// <summary>
/// Event context that has a variable to contain the learned skill
/// </summary>
public class SkillEventContext : EventContextBase
{
    public SkillEventContext(MyBehaviour source, SkillBase skill) : base(source)
    {
        Skill = skill;
    }

    /// <summary>
    /// Used when a skill needs a target; the first overload leaves TargetPosition at zero.
    /// </summary>
    public SkillEventContext(MyBehaviour source, SkillBase skill, Vector2 target) : base(source)
    {
        Skill = skill;

        TargetPosition = target;
    }

    public SkillBase Skill;

    public Vector2 TargetPosition;
}
