/// <summary>
/// Carries one integer skill number taken from the constructor.
/// </summary>
public class InputSkillEventContext : EventContextBase {
    public InputSkillEventContext(MyBehaviour source, int skill) : base(source) {
        SkillNumber = skill;
    }

    public int SkillNumber;
}
