/*
 * Runs the pre-level gun selection subscreen. While it is active, horizontal and vertical input
 * events are passed on as OnHorizontalInput and OnVerticalInput values, and confirm input confirms
 * a gun. It tracks the last gun focused by the sibling GunsSelectionController. Confirming by
 * input, or by clicking a purchased gun, sends OnGunConfirmedEvent followed by
 * CloseActiveTabEvent. EnableSubscreen delays input subscription by 0.2 seconds while
 * ReeanbleSubscreen subscribes at once, and disabling stops any pending delay and unsubscribes.
 */
using System;
using System.Collections;

using UnityEngine;

using GALDEVIO.UI.PreLevel.GunSelect;
using CanvasGroupExtension;

namespace GALDEVIO.UI.PreLevel
{
    public class GunSelectScreenController : MyBehaviour, IPreLevelSubscreen
    {
        #region Fields, Properties
        public Action OnScreenEnabled;

        public Action<float> OnHorizontalInput;
        public Action<float> OnVerticalInput;

        // Components
        private CanvasGroup canvasGroup;
        private GunsSelectionController selectionController;

        /// <summary>
        /// Handle of a pending DelaySubscription, kept so unsubscribeEvents can stop it before it
        /// subscribes after the screen was disabled.
        /// </summary>
        private Coroutine DelaySubsCoroutine;

        /// <summary>
        /// Last weapon reported through OnGunFocused; null until the first focus event.
        /// </summary>
        private WeaponBase currentSelectedGun;

        private bool isSubscribed;
        #endregion

        #region Unity API
        public override void Awake()
        {
            base.Awake();

            canvasGroup = gameObject.GetComponent<CanvasGroup>();

            selectionController = gameObject.GetComponent<GunsSelectionController>();
        }

        public override void Start()
        {
            base.Start();
            canvasGroup.Disable();

            selectionController.OnGunFocused += onGunFocused;
        }
        #endregion

        #region Class specific
        private void subscribeEvents()
        {
            // The flag makes repeated calls harmless, for example a ReeanbleSubscreen while a
            // delayed subscription is still pending.
            if(!isSubscribed)
            {
                Subscribe<InputHorizontalMenuEvent>(onHorizontalInput);
                Subscribe<InputVerticalMenuEvent>(onVerticalInput);
                Subscribe<CharacterScreenConfirmEvent>(onConfirmInput);
            }
            isSubscribed = true;
        }

        private void unsubscribeEvents()
        {
            if(DelaySubsCoroutine != null)
            {
                StopCoroutine(DelaySubsCoroutine);
                DelaySubsCoroutine = null;
            }

            if (isSubscribed)
            {
                Unsubscribe<InputHorizontalMenuEvent>(onHorizontalInput);
                Unsubscribe<InputVerticalMenuEvent>(onVerticalInput);
                Unsubscribe<CharacterScreenConfirmEvent>(onConfirmInput);
            }
            isSubscribed = false;
        }
        #endregion

        #region Button callbacks
        public void onGunClick(string tag)
        {
            SelectableGun gun = selectionController.GetGunWithTag(tag);

            // Clicks on an unknown tag or on a gun not yet purchased are ignored.
            if (gun == null || !gun.GetWeapon.Purchased)
            {
                return;
            }

            // The confirmation goes out before the close request, so listeners get the chosen
            // weapon before the tab closes.
            Notify<OnGunConfirmedEvent>(new OnGunConfirmedEventContext(this, gun.GetWeapon));
            Notify<CloseActiveTabEvent>(new EventContextBase(this));
        }
        #endregion

        #region Event Callbacks
        private void onGunFocused(WeaponBase selectedGun)
        {
            currentSelectedGun = selectedGun;
        }

        private void onConfirmInput(EventContextBase context)
        {
            Notify<OnGunConfirmedEvent>(new OnGunConfirmedEventContext(this, currentSelectedGun));
            Notify<CloseActiveTabEvent>(new EventContextBase(this));
        }

        private void onHorizontalInput(EventContextBase context)
        {
            // Expects an InputEventContext; the raw axis value is passed on unchanged.
            InputEventContext inputContext = context as InputEventContext;

            if (OnHorizontalInput != null)
            {
                OnHorizontalInput.Invoke(inputContext.FloatValue);
            }
        }

        private void onVerticalInput(EventContextBase context)
        {
            InputEventContext inputContext = context as InputEventContext;

            if (OnVerticalInput != null)
            {
                OnVerticalInput.Invoke(inputContext.FloatValue);
            }
        }
        #endregion

        #region Interface Implementation
        public void EnableSubscreen()
        {
            // Input events in the first 0.2 seconds after enabling are not handled.
            DelaySubsCoroutine = StartCoroutine(DelaySubscription());

            canvasGroup.Enable();

            // OnScreenEnabled fires at once, before the delayed subscription takes effect.
            if (OnScreenEnabled != null)
            {
                OnScreenEnabled.Invoke();
            }
        }

        void IPreLevelSubscreen.DisableSubscreen()
        {
            unsubscribeEvents();
            canvasGroup.Disable();
        }

        void IPreLevelSubscreen.ReeanbleSubscreen()
        {
            // Reenabling subscribes immediately, with no delay.
            subscribeEvents();

            canvasGroup.Enable();

            if (OnScreenEnabled != null)
            {
                OnScreenEnabled.Invoke();
            }
        }
        #endregion

        #region Coroutines
        public IEnumerator DelaySubscription()
        {
            yield return new WaitForSeconds(0.2f);

            subscribeEvents();

            // Clears the handle so a later unsubscribeEvents does not try to stop a finished
            // coroutine.
            DelaySubsCoroutine = null;
        }
        #endregion
    }
}
