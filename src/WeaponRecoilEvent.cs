/// <summary>
/// Recoil event type and its data: a number of recoil steps and a recoil power, both settable after
/// construction.
/// </summary>
public class WeaponRecoilsContext : EventContextBase
{
    public WeaponRecoilsContext(MyBehaviour eventSource, int recoilSteps, float recoilPower) : base(eventSource)
    {
        this.RecoilSteps = recoilSteps;
        this.RecoilPower = recoilPower;
    }

    public int RecoilSteps { get; set; }
    public float RecoilPower { get; set; }
}

public class WeaponRecoilsEvent : EventBase {}
