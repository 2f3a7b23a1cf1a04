/*
 * On area entry, opens the dead-or-alive screen with both choice images and the background, then
 * waits for one decision. The decision adds AliveTag or DeadTag and plays the matching clip. It
 * pays Reward only if ConfirmationTag is not yet held. Open blocks a second screen while a
 * decision is pending.
 */
using UnityEngine;
using UnityEngine.Video;

public class DeadOrAliveTrigger : SystemHub
{
    public string ConfirmationTag;
    public Sprite BackgroundSprite;

    public int Reward;

    [Header("Alive")]
    public string AliveTag;
    public VideoClip AliveClip;
    public Sprite AliveImg;

    [Header("Dead")]
    public string DeadTag;
    public VideoClip DeadClip;
    public Sprite DeadImg;

    public bool Open;


    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter, this);
    }

    private void OnObjectEnter(EventContextBase context)
    {
        var areaContext = context as AreaEventContext;
        if (areaContext.IsEntering && !Open)
        {
            Open = true;
            this.Notify<OnDeadOrAliveScreenEnableEvent>(new DeadOrAliveActivationEventContext(this, DeadImg, AliveImg, BackgroundSprite));
            // The decision handler is attached per opened screen rather than in
            // SubscribeForEvents, and it removes itself on the first decision.
            this.Subscribe<OnDeadOrAliveDecisionEvent>(OnDeadAliveDecition);
        }
    }

    private void OnDeadAliveDecition(EventContextBase context)
    {
        var dadContext = context as OnDeadOrAliveDecisionEventContext;
        this.Unsubscribe<OnDeadOrAliveDecisionEvent>(OnDeadAliveDecition);
        Open = false;

        if (dadContext.IsAliveDecision)
        {
            this.Notify<AddTagEvent>(new TagEventContext(this, AliveTag));
            this.Notify<PlayerEntersCutsceneTriggerEvent>(new PlayerEntersCutsceneTriggerContext(this, AliveClip, true));
        }
        else
        {
            this.Notify<AddTagEvent>(new TagEventContext(this, DeadTag));
            this.Notify<PlayerEntersCutsceneTriggerEvent>(new PlayerEntersCutsceneTriggerContext(this, DeadClip, true));
        }

        // Whichever choice was made, Reward is paid only while ConfirmationTag is absent. Adding
        // the tag makes any later decision skip the payment.
        var tagContext = new TagEventContext(this, ConfirmationTag);
        this.Notify<HasTagRequestEvent>(tagContext);
        if (!tagContext.Response)
        {
            this.Notify<AddTagEvent>(tagContext);
            this.Notify<RecieveCashEvent>(new IntEventContext(this, Reward));
        }
    }
}
