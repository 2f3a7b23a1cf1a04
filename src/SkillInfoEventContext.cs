/// <summary>
/// Holds a SkillBase array that the constructor leaves null.
/// </summary>
public class SkillInfoEventContext : EventContextBase {
    public SkillInfoEventContext(MyBehaviour source)
        : base(source) {
    }

    public SkillBase[] Skills;
}
