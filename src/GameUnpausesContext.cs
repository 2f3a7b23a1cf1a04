using UnityEngine;

/// <summary>
/// Sent when the game unpauses.
/// </summary>
public class GameUnpausesContext : EventContextBase
{
    public GameUnpausesContext(MyBehaviour source) : base(source)
    {
    }
}
