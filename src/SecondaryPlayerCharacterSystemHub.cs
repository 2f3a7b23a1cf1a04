using UnityEngine;
using System.Linq;
using GALDEVIO;
using GALDEVIO.Localization;

/// <summary>
/// Player Followup System Hub is set as a SECONDARY player hub.
/// </summary>
public class SecondaryPlayerCharacterSystemHub : SystemHubBase
{
    #region Public Enums
    public enum CharacterType { Jack, Ace, Queen };
    #endregion

    #region Public Fields
    [HideInInspector]
    public BoxCollider2D PlayerCollider;
    #endregion

    #region Private Fields
    /// <summary>
    /// Guards the battle input forwarding so entering or ending a battle twice does not subscribe
    /// or unsubscribe twice.
    /// </summary>
    private bool BattleEventsSubscribed;
    #endregion

    #region MyBehaviour Override Methods
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        // Arena Event
        ForwardEvent<ArenaInputBlockEndEvent>(this);

        // Misc Events
        Subscribe<BattleEnteredEvent>( OnBattleEnter);
        Subscribe<BattleEndsEvent>( OnBattleEnd);
        Subscribe<RequestAmmoInfoEvent>( OnAmmoInfoRequest);
        ForwardEvent<BloodAmountChangesEvent>(this);
        ForwardEvent<FlashHUDEvent>(this);
        ForwardEvent<CameraFocusTargetEvent>(this);
        ForwardEvent<BulletCameraCallbackEvent>(this);
        ForwardEvent<NotificationSpawnEvent>(this);

        // Data Events
        Subscribe<HUDDataRequestEvent>( OnHUDDataRequest);

        // Child Events
        SubscribeAsChild<HealthChangesEvent>( OnHealthChange, this);
        SubscribeAsChild<PrimaryWeaponAmmoChangesEvent>( OnAmmoChange, this);

        // Pass down children to Skill View
        ForwardEventToChildren<HoneyAddingFinishedEvent>(null);
    }
    #endregion

    #region Event Handling Methods
    private void OnAmmoInfoRequest(EventContextBase context)
    {
        // Outside a battle arena every child gets the ammo request; in a battle it goes through
        // only when a child reports being the current actor.
        bool talkToAllChildren = BattleArenaInputController.Instance.CurrentBattleArena == null;

        if (!talkToAllChildren)
        {
            // Only talk to the character that is in battle.
            CurrentActorEventContext currentActorContext = new CurrentActorEventContext(this);
            NotifyChildren<CurrentActorRequestEvent>(currentActorContext);

            talkToAllChildren |= currentActorContext.IsCurrentActor;
        }

        // talk to HUD to update remaining ammo
        if (talkToAllChildren)
        {
            NotifyChildren<RequestAmmoInfoEvent>(context);
        }
    }

    /// <summary>
    /// Fills the HUD data only when the requesting HUD is this character's own HUD or this
    /// character is the current actor; otherwise the context is left untouched.
    /// </summary>
    private void OnHUDDataRequest(EventContextBase context)
    {
        HUDDataEventContext hudContext = context as HUDDataEventContext;

        CurrentActorEventContext playerContext = new CurrentActorEventContext(this);
        NotifyChildren<CurrentActorRequestEvent>(playerContext);

        if (playerContext.Player.RealHUD == hudContext.HUD || playerContext.IsCurrentActor)
        {
            // Populate health data
            hudContext.CurrentHealth = playerContext.Act.CurrentHealth;
            hudContext.CurrentMana = playerContext.Player.CurrentBlood;

            // Populate total hp
            hudContext.MaxHealth = playerContext.Player.MaxHealth;
            hudContext.MaxMana = playerContext.Player.MaxBlood;

            // Populate ammo data.
            AmmoInfoEventContext ammoInfo = new AmmoInfoEventContext(this);

            // Request from the current Turn Based Unit
            NotifyChildren<RequestAmmoInfoEvent>(ammoInfo);
            hudContext.CurrentAmmo = ammoInfo.PrimaryShotCount;
            hudContext.MaxAmmo = ammoInfo.MaxPrimaryShot;
        }
    }

    private void OnAmmoChange(EventContextBase context)
    {
        Notify<PlayerPrimaryWeaponAmmoChangesEvent>(context);
    }

    /// <summary>
    /// Redirects a health change event from the children to the player state machine and any observers
    /// </summary>
    /// <param name="context">The context of the health change event</param>
    private void OnHealthChange(EventContextBase context)
    {
        // Asks the children for the actor so the player-level event can carry the HUD that belongs
        // to this character.
        HealthChangesContext healthContext = (HealthChangesContext)context;

        RequestActorEventContext actorContext = new RequestActorEventContext(this);

        NotifyChildren<RequestActorEvent>(actorContext);

        Notify<PlayerHealthChangesEvent>(new PlayerHealthChangesContext(this, healthContext.CurrentHealth, healthContext.MaxHealth, healthContext.HealthChange, actorContext.Player.RealHUD, false));
    }

    /// <summary>
    /// Tells the children that the battle has ended and stops forwarding battle input.
    /// </summary>
    /// <param name="context"></param>
    private void OnBattleEnd(EventContextBase context)
    {
        NotifyChildren<BattleEndsEvent>(context);

        if (BattleEventsSubscribed)
        {
            // Battle input is taken from the grandparent hub; both forwarders are removed together
            // to match the subscription made on battle enter.
            UnsubscribeAsChild<InputAimingEvent>(AimingDistantForwarder, ParentSystemHub.ParentSystemHub);
            UnsubscribeAsChild<InputReloadEvent>(ReloadDistantForwarder, ParentSystemHub.ParentSystemHub);

            BattleEventsSubscribed = false;
        }
    }

    /// <summary>
    /// Tells the children what the battle arena is and starts forwarding battle input.
    /// </summary>
    /// <param name="context"></param>
    private void OnBattleEnter(EventContextBase context)
    {
        NotifyChildren<BattleEnteredEvent>(context);

        // Battle input events are received from the grandparent hub and passed down to this hub's
        // children only while a battle lasts.
        if (!BattleEventsSubscribed)
        {
            SubscribeAsChild<InputAimingEvent>(AimingDistantForwarder, ParentSystemHub.ParentSystemHub);
            SubscribeAsChild<InputReloadEvent>(ReloadDistantForwarder, ParentSystemHub.ParentSystemHub);

            BattleEventsSubscribed = true;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Pass the aiming event through to the children of SecondaryPlayerCharacterSystemHub
    /// </summary>
    public void AimingDistantForwarder(EventContextBase context)
    {
        NotifyChildren<InputAimingEvent>(context);
    }

    /// <summary>
    /// Pass the reload event through to the children of SecondaryPlayerCharacterSystemHub
    /// </summary>
    /// <param name="context"></param>
    public void ReloadDistantForwarder(EventContextBase context)
    {
        NotifyChildren<InputReloadEvent>(context);
    }
    #endregion
}
