using UnityEngine;

/// <summary>
/// Event raised to ask whether the buy button has been triggered inside the GunShopHUD.
/// </summary>
public class RequestEnabledPurchaseEvent : EventBase
{
}

public class EnabledPurchaseEventContext : EventContextBase
{
    public bool Enabled;

    public EnabledPurchaseEventContext(MyBehaviour source) : base(source)
    {
        // Stays false unless a responder sets it, so no reply means the purchase is off.
        Enabled = false;//By default the player has not participated in the activation of the event.
    }
}
