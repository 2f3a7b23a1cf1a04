/*
 * Runs the bounty board screen. When enabled, it shows the chapter one background and listens for
 * the continue input, which accepts the notice and closes the screen. It also shows either
 * keyboard or controller hints. The back input closes the screen only while a controller is
 * connected, and that subscription is added or removed as the connection changes. On disable, it
 * drops its input subscriptions and announces that the board closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BountyBoardScreen : ScreenBase
{
    public Image BackgroundImage;

    public Sprite ChapterOneSprite;

    public RectTransform KeyboardControls;
    public RectTransform XBoxControls;

    /// <summary>
    /// Last controller state seen. It mirrors whether the back-input subscription is currently
    /// held, so the open, change and close handlers must keep it in step.
    /// </summary>
    private bool ControllerConnected;

    public override void OnScreenEnable()
    {
        base.OnScreenEnable();
        this.OnBountyBoardOpen();
    }

    public override void OnScreenDisable()
    {
        base.OnScreenDisable();
        this.OnCloseActions();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<InputControllerConnectionChangesEvent>(this.OnControllerChange);

        this.ControllerConnected = InputManager.Instance.ControllerConnected;
    }

    private void OnControllerChange(EventContextBase context)
    {
        // Ignores changes while the screen object is inactive or when the state has not flipped,
        // so the back handler is never subscribed twice. OnBountyBoardOpen re-reads the state on
        // the next open.
        if (!this.gameObject.activeSelf || InputManager.Instance.ControllerConnected == ControllerConnected)
            return;

        if (InputManager.Instance.ControllerConnected)
        {
            this.Subscribe<InputBloodsuckingOrBackEvent>(OnClose);
        }
        else
        {
            this.Unsubscribe<InputBloodsuckingOrBackEvent>(OnClose);
        }

        ControllerConnected = InputManager.Instance.ControllerConnected;
    }

    private void OnClose(EventContextBase context)
    {
        this.Notify<CloseActiveScreenEvent>(new EventContextBase(this));
    }

    public void OnAccept(EventContextBase context)
    {
        this.Notify<NoticeAcceptedEvent>(new EventContextBase(this));
        this.Notify<CloseActiveScreenEvent>(new EventContextBase(this));
    }

    private void OnBountyBoardOpen()
    {
        this.Subscribe<InputJumpOrContinueEvent>(OnAccept);

        this.BackgroundImage.sprite = this.ChapterOneSprite;

        ControllerConnected = InputManager.Instance.ControllerConnected;

        if (ControllerConnected)
        {
            this.Subscribe<InputBloodsuckingOrBackEvent>(OnClose);

            KeyboardControls.gameObject.SetActive(false);
            XBoxControls.gameObject.SetActive(true);

        }
        else
        {
            XBoxControls.gameObject.SetActive(false);
            KeyboardControls.gameObject.SetActive(true);
        }
    }

    private void OnCloseActions()
    {
        this.Unsubscribe<InputJumpOrContinueEvent>(OnAccept);

        // Unsubscribes the back handler only when the flag says it was subscribed, matching the
        // open and change handlers.
        if (ControllerConnected)
            this.Unsubscribe<InputBloodsuckingOrBackEvent>(OnClose);

        this.Notify<BountyBoardCloseEvent>(new EventContextBase(this));
    }
}
