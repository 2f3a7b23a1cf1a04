/*
 * Bounty board that, when its interact button fires, announces that the board is open, passing its
 * poster sprite and target tag, and sends a switch-flipped event. Accepting a notice disables
 * further interaction and hides the point-of-interest marker. Start activates the optional marker
 * and finds the child InteractObjectControl that OnBountyAccept uses.
 */
using UnityEngine;

public class BountyBoardSystemHub:SystemHubBase {
  public PointOfInterestIndicator POIIndicator;
  [HideInInspector]
  public InteractObjectControl InteractControl;
  public Sprite PosterSprite;
  public string TargetTag;

  public override void Start()
  {
    base.Start();
    if(POIIndicator != null)
    {
      POIIndicator.Activate();
    }
    InteractControl = GetComponentInChildren<InteractObjectControl>();
  }

  protected override void SubscribeForEvents()
  {
    base.SubscribeForEvents();
    Subscribe<BountyBoardCloseEvent>(OnBountyBoardClose);
    Subscribe<NoticeAcceptedEvent>(OnBountyAccept);
    SubscribeAsChild<ButtonTriggerFiresEvent>(OnInteractButtonPressed,this);
    ForwardEvent<RegisterInteractableEvent>(this);
    ForwardEvent<InteractInfoQueryEvent>(this);
    ForwardEvent<UnregisterInteractableEvent>(this);
  }

  private void OnBountyAccept(EventContextBase context)
  {
    // InteractControl comes from the child lookup in Start, so a child control must exist by then.
    InteractControl.DisableInteract(true);
    if(POIIndicator != null)
    {
      POIIndicator.gameObject.SetActive(false);
    }
  }

  private void OnBountyBoardClose(EventContextBase context)
  {
  }

  public void OnInteractButtonPressed(EventContextBase context)
  {
    Notify<BountyBoardOpenEvent>(new BountyEventContext(this,PosterSprite,TargetTag));
    Notify<SwitchFlippedEvent>(new EventContextBase(this));
  }
}
