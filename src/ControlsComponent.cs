/*
 * Shows the controls overlay with the keyboard or controller layout, following controller
 * connection changes while it is open. When the back input arrives, it asks for itself to be
 * closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlsComponent : UIComponentBase
{
    public Image OverlayImage;
    public Sprite KeyboardControlsLayout;
    public Sprite ControllerControlsLayout;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<InputBloodsuckingOrBackEvent>(OnBackPressed);
        Subscribe<InputControllerConnectionChangesEvent>(OnControllerConectivitiyChange);
    }

    private void OnControllerConectivitiyChange(EventContextBase context)
    {
        var realContext = (InputControllerConnectionChangesContext)context;

        if (realContext.IsControllerConnected)
        {
            OverlayImage.sprite = ControllerControlsLayout;
            
        }
        else
        {
            OverlayImage.sprite = KeyboardControlsLayout;
            
        }
    }

    /// <summary>
    /// Requests that this component be toggled off; the number passed is forwarded unchanged in the
    /// toggle context.
    /// </summary>
    private void OnBackPressed(EventContextBase context)
    {
        Notify<ToggleUIComponentEvent>(new ToggleEventContext(this, false, 4));
    }

    /// <summary>
    /// Picks the layout for the current input device and tells the active screen to stop taking
    /// inputs (toggle false) before showing.
    /// </summary>
    public override void Show()
    {
        if (InputManager.Instance.ControllerConnected)
        {
            OverlayImage.sprite = ControllerControlsLayout;
        }
        else
        {
            OverlayImage.sprite = KeyboardControlsLayout;
        }

        Notify<ToggleActiveScreenInputsEvent>(new ToggleEventContext(this, false, 0));
        base.Show();
    }

    public override void OnComponentEnable()
    {
        base.OnComponentEnable();
        Show();
    }

    /// <summary>
    /// Hides the overlay before the base disable runs.
    /// </summary>
    public override void OnComponentDisable()
    {
        Hide();
        base.OnComponentDisable();
    }

}
