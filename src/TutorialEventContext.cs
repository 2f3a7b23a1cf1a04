/*
 * Wraps one BattleArenaInputController tutorial state, set once by the constructor, together with
 * the EventContextBase source.
 */
using UnityEngine;

/// <summary>
/// Carries the battle-arena tutorial step.
/// </summary>
public class TutorialEventContext : EventContextBase
{
    public TutorialEventContext(MyBehaviour source, BattleArenaInputController.BattleArenaTutorialState currentState) : base(source)
    {
        CurrentState = currentState;
    }

    public BattleArenaInputController.BattleArenaTutorialState CurrentState;
}
