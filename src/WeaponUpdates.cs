/// <summary>
/// Request event whose context has primary, explosive and melee weapon-state fields; the
/// constructor leaves them unset, so they are filled after creation.
/// </summary>
public class WeaponInfoRequestEvent : EventBase { }

public class WeaponInfoRequestEventContext : EventContextBase
{
    public WeaponController.WeaponStateInfo Primary;
    public WeaponController.WeaponStateInfo Explosive;
    public WeaponController.WeaponStateInfo Melee;

    public WeaponInfoRequestEventContext(MyBehaviour source) : base(source)
    {

    }
}
