/*
 * Shop entrance that, when interacted with, requests a fade-out, waits until it finishes and then
 * opens the gun shop with the configured guns plus, when the Eldorado tags are held, the unlocked
 * Eldorado weapon. Buying a gun adds PurchaseTag through AddTagEvent. Interactable registration
 * events go up through ForwardEvent and InputInteractEvent goes down to the children.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GunShopEntrySystemHub : SystemHubBase
{
    public ColtWeapon[] AvailableGuns;
    public string PurchaseTag;
    public static string[] EldoradoPieces = {"EldoradoPiece000",
                                            "EldoradoPiece001",
                                            "EldoradoPiece002",
                                            "EldoradoPiece003",
                                            "EldoradoPiece004",
                                            "EldoradoPiece005"
    };

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<GALDEVIO.OnGunBoughtEvent>(OnGunBought);
        Subscribe<RequestEnabledPurchaseEvent>(OnPurchaseEnabledRequest);
        SubscribeAsChild<ButtonTriggerFiresEvent>(OnInteract, this);
        ForwardEvent<RegisterInteractableEvent>(this);
        ForwardEvent<InteractInfoQueryEvent>(this);
        ForwardEvent<UnregisterInteractableEvent>(this);
        ForwardEventToChildren<InputInteractEvent>();
    }

    private void OnPurchaseEnabledRequest(EventContextBase context)
    {
        EnabledPurchaseEventContext purchaseEvent = context as EnabledPurchaseEventContext;

    }

    private void OnGunBought(EventContextBase context)
    {
        Notify<AddTagEvent>(new TagEventContext(this, PurchaseTag));
    }

    private void OnInteract(EventContextBase context)
    {
        FadingEventContext fadeContext = new FadingEventContext(this, true, 0, -1, null);
        Notify<FadeOutRequestEvent>(fadeContext);
        Notify<SwitchFlippedEvent>(new EventContextBase(this));

        // The coroutine polls Faded on this same context object, so it waits until a fade handler
        // marks it; if none does, the shop never opens.
        StartCoroutine(WaitForFade(fadeContext));
    }

    public IEnumerator WaitForFade(FadingEventContext fade)
    {
        while (!fade.Faded)
            yield return null;

        TagEventContext context = new TagEventContext(this, EldoradoPieces);
        Notify<HasTagRequestEvent>(context);

        // Copies AvailableGuns into a new list so adding the Eldorado weapon leaves the serialized
        // array unchanged.
        List<ColtWeapon> guns = new List<ColtWeapon>();
        guns.AddRange(AvailableGuns);
        // Response is read back from the context after Notify returns, so the tag check must be
        // answered during the notification.
        if (context.Response)
        {
            EldoradoWeapon eldoradoWeapon = UnlockableManager.Instance.EldoradoWeapon;
            if (eldoradoWeapon != null)
            {
                guns.Add(eldoradoWeapon);
            }
        }

        Notify<GunShopEnterEvent>(new GunShopEventContext(this, guns.ToArray()));
    }
}
