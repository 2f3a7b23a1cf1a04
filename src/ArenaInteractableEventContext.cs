using UnityEngine;

/// <summary>
/// Carries the battle-arena interactable and whether interaction with it starts (true) or ends.
/// </summary>
public class ArenaInteractableEventContext : EventContextBase
{
    public ArenaInteractableEventContext(MyBehaviour source, BattleArenaInteractableObject interactable, bool toggle) : base(source)
    {
        Interactable = interactable;
        Toggle = toggle;
    }

    public BattleArenaInteractableObject Interactable;
    public bool Toggle;
}
