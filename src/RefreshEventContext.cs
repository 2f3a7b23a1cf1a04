using UnityEngine;

/// <summary>
/// Asks for a weapon's attachment slot to be refreshed, drawn (Unholster) or holstered.
/// </summary>
public class RefreshEventContext : EventContextBase
{
    public RefreshEventContext(MyBehaviour source, PlayerStateBase.WeaponTypes weaponToRefresh, bool unholster) : base(source)
    {
        WeaponToRefresh = weaponToRefresh;
        Unholster = unholster;
    }

    public PlayerStateBase.WeaponTypes WeaponToRefresh;
    public bool Unholster;
}
