using System;

namespace GALDEVIO.UI
{
    /// <summary>
    /// A menu screen that ScreensManager can open, close, shut down and turn back on.
    /// </summary>
    public interface IScreenControllable
    {
        bool IsScreenDisabled { get; }
        void EnableScreen(EventContextBase extraOpeningContext);
        void DisableScreen(Action onScreenDisabled);
        void ShutDownScreen();
        void TurnOnScreen();
        void DisableFocus();
    }
}
