using UnityEngine;

/// <summary>
/// Event context that is used to set the current active HUD. 
/// </summary>
public class HUDTypeEventContext : EventContextBase
{
    public HUDTypeEventContext(MyBehaviour source, PlayerActor.HUDType hud) : base(source)
    {
        // Sets which HUD layout is active.
        HudType = hud;
    }

    public PlayerActor.HUDType HudType;
}
