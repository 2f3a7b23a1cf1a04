using UnityEngine;
using GALDEVIO.UI;

/// <summary>
/// An entry of the radial action menu: a player action (GALDEVIO.ActionBase) or a skill (SkillBase).
/// </summary>
public interface IRadialMenuItem
{
    string GetName { get; }
    string GetDescription { get; }
    bool IsFreeAction { get; }
    bool IsAmmoRequested { get; }
    int GetBloodCost { get; }
    int GetActionPointsCost { get; }
    Sprite GetActiveSprite { get; }
    Sprite GetInactiveSprite { get; }
    IOnSelectItemCallback GetOnSelectItemCallback { get; }
    TurnBasedControlComponent.ActionType GetActionType { get; }
    ButtonTips[] GetButtonTips { get; }
    int GetDamage(PlayerActor actor);
}
