/// <summary>
/// Names a SkillBase and its SkillControl.SkillPath, with an Active flag that defaults to true when
/// omitted.
/// </summary>
public class SkillUsedEventContext : EventContextBase {
    public SkillUsedEventContext(MyBehaviour source, SkillBase skill, SkillControl.SkillPath path, bool active = true) : base(source) {
        TargetSkill = skill;
        Active = active;
        SelectedPath = path;
    }

    public SkillBase TargetSkill;
    public bool Active;
    public SkillControl.SkillPath SelectedPath;
}
