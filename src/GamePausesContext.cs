using UnityEngine;

/// <summary>
/// Sent when the game pauses.
/// </summary>
public class GamePausesContext : EventContextBase
{
    public GamePausesContext(MyBehaviour source) : base(source)
    {
    }
}
