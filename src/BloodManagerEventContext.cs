/// <summary>
/// Constructor sets only the source; Blood and PCSkillControl stay null until assigned.
/// </summary>
public class BloodManagerEventContext : EventContextBase {
    public BloodManagerEventContext(MyBehaviour source) : base(source) {
    }

    public BloodManager Blood;
    public SecondarySkillControl PCSkillControl;
}
