using UnityEngine;
namespace GALDEVIO
{
    /// <summary>
    /// Notification event triggering that the game is just about to start (PreLevelScreen).
    /// </summary>
    public class OnPreLevelScreenEnableEvent : EventBase { }
}
