using UnityEngine;
namespace GALDEVIO.UI
{
    /// <summary>
    /// Notification event, triggered on pressing the Back / Previous button on any of the menu screens.
    /// </summary>
    public class OnPreviousMenuEvent : EventBase { }
}
