/*
 * Drives the main menu screen. The static image's sprite switches between keyboard and controller
 * art on each connection change event. The screen keeps a selected button in the GUI manager's
 * event system so that keyboard or controller navigation has a starting point. Enabling the screen
 * or subscribing to input selects the default button, and disabling it unsubscribes input and
 * clears the selection. Hovering moves the selection to the hovered button, and the buttons raise
 * events for a new game, for opening the controls panel, or start quitting.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Main menu screen.
/// </summary>
[System.Obsolete]
public class MainMenuScreen : ScreenBase
{
    public RectTransform NuGUIParent;

    public Image MainMenuStaticImage;

    public Sprite KeyboardMainMenuSprite;

    public Sprite ControllerMainMenuSprite;

    public Button DefaultSelectedMainMenuItem;

    /// <summary>
    /// The last selected button, kept so that repeated hover calls on the same button do nothing.
    /// </summary>
    Button LastSelectedMainMenuButton;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<InputControllerConnectionChangesEvent>(OnControllerConnectionChange);
    }

    private void OnControllerConnectionChange(EventContextBase context)
    {
        InputControllerConnectionChangesContext changesContext = context as InputControllerConnectionChangesContext;
        MainMenuStaticImage.sprite = changesContext.IsControllerConnected ? ControllerMainMenuSprite : KeyboardMainMenuSprite;
    }

    public override void OnScreenEnable()
    {
        base.OnScreenEnable();
        LastSelectedMainMenuButton = DefaultSelectedMainMenuItem;
        GUIManager.UIEventSystem.SetSelectedGameObject(LastSelectedMainMenuButton.gameObject);
    }

    public override void OnScreenDisable()
    {
        base.OnScreenDisable();
        // Disabling also goes through UnsubscribeFromInputEvents, which clears both the tracked
        // and the event-system selection.
        UnsubscribeFromInputEvents();
    }

    public override void SubscribeForInputEvents()
    {
        base.SubscribeForInputEvents();
        LastSelectedMainMenuButton = DefaultSelectedMainMenuItem;
        GUIManager.UIEventSystem.SetSelectedGameObject(LastSelectedMainMenuButton.gameObject);
    }

    public override void UnsubscribeFromInputEvents()
    {
        base.UnsubscribeFromInputEvents();
        LastSelectedMainMenuButton = null;
        GUIManager.UIEventSystem.SetSelectedGameObject(null);
    }

    public void OnMainMenuButtonHover(Button thisButton)
    {
        Log("main menu button selected: " + thisButton);
        if (thisButton != LastSelectedMainMenuButton)
        {
            // Skips the nested selection call while the event system is already selecting, but
            // still records the hovered button as the last selection.
            if (!EventSystem.current.alreadySelecting)
            {
                GUIManager.UIEventSystem.SetSelectedGameObject(thisButton.gameObject);
            }

            LastSelectedMainMenuButton = thisButton;
        }
    }

    public void OnNewGameButtonClick()
    {
        // Sends profile index 0 with the new-game event.
        Notify<NewGameClickedEvent>(new ProfileSelectedEventContext(this, 0));
    }

    public void OnControlsButtonClick()
    {
        // Requests the Controls UI component to be shown, passing the enum value as an int.
        Notify<ToggleUIComponentEvent>(new ToggleEventContext(this, true, (int)GUIControl.UIComponentTypes.Controls));
    }

    public void OnExitClick()
    {
        // Runs GameControl's QuitGame as a coroutine on this screen, passing 0f.
        StartCoroutine(GameControl.Instance.QuitGame(0f));
    }
}
