using UnityEngine;

/// <summary>
/// Event requiring hud data to be returned in a form of an event context.
/// </summary>
public class HUDDataRequestEvent : EventBase
{

}

public class HUDDataEventContext : EventContextBase
{
    public HUDDataEventContext(MyBehaviour source) : base(source)
    {
    }

    /// <summary>
    /// All values start at zero until a responder fills them in.
    /// </summary>
    public PlayerActor.HUDType HUD;

    public int CurrentHealth;

    public int MaxHealth;

    public int CurrentAmmo;

    public int MaxAmmo;

    public int CurrentMana;

    public int MaxMana;

    public int CurrentSecondaryAmmo, MaxSecondaryAmmo;
}
