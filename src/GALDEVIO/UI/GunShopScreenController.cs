/*
 * Runs the gun shop screen. Entering the shop fills the weapon scroll with the offered weapons
 * followed by every other purchasable weapon, selects the first page, shows the canvas group, asks
 * for a fade-in and for the player profile, and updates the money text and status tabs. Scroll
 * input moves pages, and each page change maps the page number back to a weapon and refreshes the
 * attribute panel and tabs. Confirming asks for a purchase through an event when the weapon can be
 * bought, and leaving clears the scroll and reports the selected weapon.
 */
using System;
using System.Linq;
using CanvasGroupExtension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace GALDEVIO.UI
{
    public class GunShopScreenController : MyBehaviour
    {
        /// <summary>
        /// Invoked at the end of entering and of leaving the shop; listeners such as
        /// SergioAnimController subscribe in their Awake.
        /// </summary>
        public Action OnScreenEnabled;
        public Action OnScreenDisabled;

        public bool IsScreenEnabled
        {
            get
            {
                return currentCanvasGroup.IsEnabled();
            }
        }

        /// <summary>
        /// Set by SetInitialGun and onGunChanged; it keeps the last selection after the shop
        /// closes.
        /// </summary>
        public ColtWeapon CurrentColtWeapon { get; private set; }

        [SerializeField]
        private TMP_Text currentMoneyValueText;

        [SerializeField]
        private GameObject purchasedTabGO;

        [SerializeField]
        private GameObject outOfStockTabGO;

        [SerializeField]
        private GameObject notEnoughMoneyTabGO;

        private HorizontalScrollSnap gunsHorizontalScroll;

        private CanvasGroup currentCanvasGroup;

        private GunAttributesController gunAttributesController;
        private WeaponsScrollManager weaponsScrollManager;


        // AVAILABLE WEAPONS
        private ColtWeapon[] availableWeapons;
        /// <summary>
        /// Purchasable weapons not offered in this visit; their pages follow the offered ones, so
        /// page availableWeapons.Length shows unavailableWeapons[0].
        /// </summary>
        private ColtWeapon[] unavailableWeapons;

        public override void Awake()
        {
            base.Awake();

            gunAttributesController = gameObject.GetComponentInChildren<GunAttributesController>();
            weaponsScrollManager = gameObject.GetComponentInChildren<WeaponsScrollManager>();

            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            gunsHorizontalScroll = gameObject.GetComponentInChildren<HorizontalScrollSnap>();
        }

        public override void Start()
        {
            base.Start();

            // The canvas group is disabled only after the listener is registered, so the screen
            // starts hidden and page changes are ignored until the shop is entered.
            gunsHorizontalScroll.OnSelectionPageChangedEvent.AddListener(onGunChanged);

            currentCanvasGroup.Disable();
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<GunShopEnterEvent>(onGunshopEntered);
            Subscribe<InputNextGunEvent>(onNextGunInput);
            Subscribe<InputPrevGunEvent>(onPreviousGunInput);
            Subscribe<InputConfirmGunEvent>(onConfirmGunInput);
            Subscribe<InputGunStoreExitEvent>(onExitGunshopInput);

            Subscribe<OnMoneyValueChangedEvent>(onMoneyValueChanged);
        }

        private void onMoneyValueChanged(EventContextBase context)
        {
            var ctx = (context as OnMoneyValueChangedEventContext);

            setCurrentMoneyValue(ctx.CurrentMoneyValue);
            // The tab depends on money, so it is re-evaluated whenever the balance changes once a gun is selected.
            if(CurrentColtWeapon != null)
            {
                setTabsAccordingToCurrentWeapon(CurrentColtWeapon);
            }
        }

        private void onGunshopEntered(EventContextBase context)
        {
            UIControll.instance.ViewMode = GUIControl.GameViewMode.GunShop;

            availableWeapons = (context as GunShopEventContext).AvailableWeapons;
            // Except removes every offered weapon and also collapses duplicates in the purchasable
            // list.
            unavailableWeapons = UnlockableManager.Instance.PurchasableWeapons.Except(availableWeapons).Cast<ColtWeapon>().ToArray();

            // Offered weapons are added first so page numbers below availableWeapons.Length refer
            // to them.
            weaponsScrollManager.AddWeapons(availableWeapons);
            weaponsScrollManager.AddWeapons(unavailableWeapons);

            // Init calls back into SetInitialGun(0), which sets CurrentColtWeapon; the tab update
            // below relies on this, and it needs at least one offered weapon.
            weaponsScrollManager.Init();

            // Enabling the canvas group after Init means any page change raised while building the
            // layout is ignored by onGunChanged.
            currentCanvasGroup.Enable();

            var fadingCtx = new FadingEventContext(this, true);
            Notify<FadeInRequestEvent>(fadingCtx);

            var profileCtx = new RequestProfileEventContext(this);
            // Profile is read right after Notify returns, so the profile handler has to fill it
            // during the call.
            Notify<CurrentProfileRequestEvent>(profileCtx);
            setCurrentMoneyValue(profileCtx.Profile.MoneyAmount);

            setTabsAccordingToCurrentWeapon(CurrentColtWeapon);

            OnScreenEnabled?.Invoke();
        }

        private void onNextGunInput(EventContextBase context)
        {
            gunsHorizontalScroll.NextScreen();
        }

        private void onPreviousGunInput(EventContextBase context)
        {
            gunsHorizontalScroll.PreviousScreen();
        }

        private void onConfirmGunInput(EventContextBase context)
        {
            var profileCtx = new RequestProfileEventContext(this);
            Notify<CurrentProfileRequestEvent>(profileCtx);

            // Purchase is requested only for a weapon that is not yet purchased, is affordable and
            // is offered in this visit; otherwise the input does nothing.
            if(
                !CurrentColtWeapon.Purchased &&
                profileCtx.Profile.MoneyAmount >= CurrentColtWeapon.MoneyCost &&
                availableWeapons.Contains(CurrentColtWeapon)
            )
            {
                Notify<OnGunBoughtEvent>(
                    new OnGunBoughtEventContext(
                        this,
                        CurrentColtWeapon
                    )
                );
            }
        }

        private void onExitGunshopInput(EventContextBase context)
        {
            disableGunShop();
        }
        
        private void disableGunShop()
        {
            // The canvas group is disabled before the scroll is emptied, so any page change raised
            // by the removal is caught by the IsScreenEnabled guard.
            currentCanvasGroup.Disable();
            weaponsScrollManager.RemoveAllWeapons();

            UIControll.instance.ViewMode = GUIControl.GameViewMode.InGameFree;

            // The leave event carries the last selected weapon, which may be unpurchased or out of
            // stock.
            Notify<GunShopLeaveEvent>(new GunShopEventContext(this, CurrentColtWeapon));

            OnScreenDisabled?.Invoke();
        }

        private void onGunChanged(int gunID)
        {
            if(IsScreenEnabled)
            {
                // Maps the page to a weapon: with 3 offered and 2 unavailable weapons, page 1 is
                // availableWeapons[1] with the unlocked sprite and page 4 is unavailableWeapons[1]
                // with the locked sprite.
                if(gunID < availableWeapons.Length)
                {
                    CurrentColtWeapon = availableWeapons[gunID];
                    weaponsScrollManager.UpdateGunItems(gunID, CurrentColtWeapon.GunShopSpriteUnlocked);
                }
                else
                {
                    CurrentColtWeapon = unavailableWeapons[gunID - availableWeapons.Length];
                    weaponsScrollManager.UpdateGunItems(gunID, CurrentColtWeapon.GunShopSpriteLocked);
                }

                gunAttributesController.SetupGunAttributes(CurrentColtWeapon);
                setTabsAccordingToCurrentWeapon(CurrentColtWeapon);
            }
        }

        /// <summary>
        /// Called by WeaponsScrollManager.Init with page 0; it sets the weapon and attributes but
        /// not the tabs, which onGunshopEntered updates afterwards.
        /// </summary>
        public void SetInitialGun(int gunID)
        {
            CurrentColtWeapon = availableWeapons[gunID];
            gunAttributesController.SetupGunAttributes(CurrentColtWeapon);

            weaponsScrollManager.SetInitialGun(gunID, CurrentColtWeapon.GunShopSpriteUnlocked);
        }

        private void setCurrentMoneyValue(int moneyValue)
        {
            currentMoneyValueText.text = string.Format("$ {0}", moneyValue);
        }

        private void setTabsAccordingToCurrentWeapon(ColtWeapon currentGun)
        {
            var profileCtx = new RequestProfileEventContext(this);
            Notify<CurrentProfileRequestEvent>(profileCtx);

            // Tabs are picked by priority: purchased, then not offered, then too expensive, else
            // none. An unpurchased offered weapon costing 300 with 250 money shows only the
            // not-enough-money tab.
            if(currentGun.Purchased)
            {
                purchasedTabGO.SetActive(true);
                outOfStockTabGO.SetActive(false);
                notEnoughMoneyTabGO.SetActive(false);
            }
            else if(Array.IndexOf(availableWeapons, currentGun) == -1)
            {
                purchasedTabGO.SetActive(false);
                outOfStockTabGO.SetActive(true);
                notEnoughMoneyTabGO.SetActive(false);
            }
            else if(profileCtx.Profile.MoneyAmount < currentGun.MoneyCost)
            {
                purchasedTabGO.SetActive(false);
                outOfStockTabGO.SetActive(false);
                notEnoughMoneyTabGO.SetActive(true);
            }
            else
            {
                purchasedTabGO.SetActive(false);
                outOfStockTabGO.SetActive(false);
                notEnoughMoneyTabGO.SetActive(false);
            }
        }
    }
}
