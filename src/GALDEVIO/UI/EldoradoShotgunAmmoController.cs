/*
 * Shows the single shotgun shell object while the secondary weapon's current ammo is above zero
 * and hides it at zero, updating on each secondary ammo change event.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class EldoradoShotgunAmmoController : MyBehaviour
    {
        [SerializeField]
        private GameObject shotgunBullet;

        #region Overridden Methods

        protected override void SubscribeForEvents()
        {
            this.Subscribe<PlayerSecondaryWeaponAmmoChangesEvent>(onAmmoChanged);
        }

        #endregion

        #region Specific Methods

        private void onAmmoChanged(EventContextBase context)
        {
            shotgunBullet.SetActive((context as WeaponAmmoChangesContext).CurrentAmmo > 0);
        }

        #endregion
    }
}
