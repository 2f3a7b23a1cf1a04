/*
 * Runs one character's HUD. It shows or hides its canvas group and decides whether ammo, health
 * and blood events are forwarded to its child controllers. ActivateSpecificHUD seeds the health,
 * mana and bullet controllers found on the same GameObject with a data context, then starts
 * forwarding. DeactivateSpecificHUD hides the group and stops forwarding, so an inactive HUD's
 * controllers stop receiving those events.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    public class SpecificHUDHub : SystemHub
    {
        public PlayerActor.HUDType HUDType;

        /// <summary>
        /// Guards the forwarding calls so each event type is registered or removed only once per
        /// switch.
        /// </summary>
        private bool isForwardingtoChildren;

        private CanvasGroup hudCanvasGroup;

        private HealthController healthController;
        private ManaPointsController manaController;
        private BulletsCylinderController bulletsController;

        public override void Awake()
        {
            base.Awake();

            hudCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            // All three controllers are looked up on this GameObject, and ActivateSpecificHUD
            // needs each of them.
            healthController = gameObject.GetComponent<HealthController>();
            manaController = gameObject.GetComponent<ManaPointsController>();
            bulletsController = gameObject.GetComponent<BulletsCylinderController>();
        }

        public void ActivateSpecificHUD(HUDDataEventContext dataContext)
        {
            hudCanvasGroup.alpha = 1f;

            healthController.SetupHealth(dataContext.CurrentHealth, dataContext.MaxHealth);
            manaController.SetupMana(dataContext.CurrentMana);
            // Bullets are seeded from current and maximum primary ammo, which SetupBullets turns
            // into a count of spent chambers.
            bulletsController.SetupBullets(dataContext.CurrentAmmo, dataContext.MaxAmmo);
            startForwardingEventsToChildren();
        }

        public void DeactivateSpecificHUD()
        {
            hudCanvasGroup.alpha = 0f;
            stopForwardingEventsToChildren();
        }

        #region ForwardEvents Specific Methods

        private void startForwardingEventsToChildren()
        {
            if (!isForwardingtoChildren)
            {
                this.ForwardEventToChildren<PlayerPrimaryWeaponAmmoChangesEvent>();
                this.ForwardEventToChildren<PlayerSecondaryWeaponAmmoChangesEvent>();
                this.ForwardEventToChildren<PlayerHealthChangesEvent>();
                this.ForwardEventToChildren<BloodAmountChangesEvent>();

                isForwardingtoChildren = true;
            }
        }

        private void stopForwardingEventsToChildren()
        {
            if (isForwardingtoChildren)
            {
                this.StopForwardingEventToChildren<PlayerPrimaryWeaponAmmoChangesEvent>();
                this.StopForwardingEventToChildren<PlayerSecondaryWeaponAmmoChangesEvent>();
                this.StopForwardingEventToChildren<PlayerHealthChangesEvent>();
                this.StopForwardingEventToChildren<BloodAmountChangesEvent>();

                isForwardingtoChildren = false;
            }
        }

        #endregion
    }
}
