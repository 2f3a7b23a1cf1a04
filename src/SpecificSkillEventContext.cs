/// <summary>
/// Identifies a skill either by name or by path and ActionType. The second form sets SkillName to
/// empty, and neither constructor sets Skill, which starts null.
/// </summary>
public class SpecificSkillEventContext : EventContextBase {
    public SpecificSkillEventContext(MyBehaviour source, string name) : base(source) {
        SkillName = name;
    }

    public SpecificSkillEventContext(MyBehaviour source, SkillControl.SkillPath path, TurnBasedControlComponent.ActionType skillOrder) : base(source) {
        Path = path;
        SkillID = skillOrder;
        SkillName = string.Empty;
    }

    public string SkillName;
    public SkillControl.SkillPath Path;
    public TurnBasedControlComponent.ActionType SkillID;
    public SkillBase Skill;
}
