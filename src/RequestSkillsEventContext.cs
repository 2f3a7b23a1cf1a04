using UnityEngine;

/// <summary>
/// Request for the player's skills and stars; SkillManager fills it in (an Unselected path becomes the selected one).
/// </summary>
public class RequestSkillsEventContext : EventContextBase
{
    public RequestSkillsEventContext(MyBehaviour source, SkillControl.SkillPath currentPath = SkillControl.SkillPath.Unselected) : base(source)
    {
        CurrentPath = currentPath;
    }

    public SkillControl.SkillPath CurrentPath;
    public int AssignedStars;
    public int UnassignedStars;
    public SkillBase[] GoodSkills;
    public SkillBase[] BadSkills;
    public SkillBase[] UglySkills;

    /// <summary>
    /// The skills of one path; empty for a path with no skill list (Unselected, OtherPC), since the callers (character screen,
    /// skill tree) walk the result unchecked.
    /// </summary>
    public SkillBase[] GetSkillsFromPath(SkillControl.SkillPath path)
    {
        switch (path)
        {
            case SkillControl.SkillPath.Good: return GoodSkills;
            case SkillControl.SkillPath.Bad: return BadSkills;
            case SkillControl.SkillPath.Ugly: return UglySkills;
            default: return new SkillBase[0];
        }
    }
}
