using UnityEngine;

/// <summary>
/// Event raised to toggle visibility of the window-screen components.For example, toggle the visibility of the game's Main menu.
/// </summary>
public class ToggleMainMenuEvent : EventBase { }

/// <summary>
/// Event raised to toggle the visibility of the active screen in the MainMenu.
/// </summary>
public class ToggleActiveScreenInputsEvent : EventBase { }

/// <summary>
/// Event raised to toggle the visiblity flag of the SingleGUIScreenManager.
/// </summary>
public class ToggleSingleImageEvent : EventBase
{

}


/// <summary>
/// Event raised to toggle visibility of the TB controls.
/// </summary>
public class ToggleTBControlsEvent : EventBase
{
}

/// <summary>
/// Event raised to toggle a UI component.
/// </summary>
public class ToggleUIComponentEvent : EventBase
{

}



/// <summary>
/// Event context that each of the above events uses to denote the visibility of the HUD components.
/// </summary>
public class ToggleEventContext : EventContextBase
{
    /// <summary>
    /// Only Toggle is required; Info defaults to 0 and no animation runs unless isAnimating is
    /// true.
    /// </summary>
    public ToggleEventContext(MyBehaviour source, bool toggle, int info = 0, bool isAnimating = false, float timeToToggle = 0f, System.Action onToggleFinished = null) : base(source)
    {
        Toggle = toggle;

        // Extra integer whose meaning depends on which toggle event carries it.
        Info = info;

        IsAnimating = isAnimating;
        TimeToToggle = timeToToggle;
        OnToggleFinished = onToggleFinished;
    }

    public bool Toggle;
    public int Info;
    public readonly bool IsAnimating;
    public readonly float TimeToToggle;
    /// <summary>
    /// Callback run after an animated toggle ends; null when none was given.
    /// </summary>
    public readonly System.Action OnToggleFinished;

    /// <summary>
    /// Info values the GALDEVIO HUD listens for, numbered like GUIControl.UIComponentTypes.
    /// </summary>
    public static class ToggleInfo
    {
        public const int MainHUD = (int)GUIControl.UIComponentTypes.HUD;
    }
}
