/*
 * Secondary fire of the primary weapon: damage and localization tag come from the weapon, and
 * availability depends on which ammo the shot spends.
 */
using UnityEngine;
using GALDEVIO.UI;

namespace GALDEVIO
{
	[CreateAssetMenu(fileName = "EmptyAction", menuName = "Actions/SecondaryShootAction")]
	public class SecondaryShootAction : ActionBase
    {
        public override int GetDamage(PlayerActor actor)
        {
            return actor.PrimaryWeapon.SecondaryShotDamage;
        }

		public override bool IsActive(MyBehaviour myBehaviour)
		{
            AmmoInfoEventContext ammoRequestEvent = new AmmoInfoEventContext(myBehaviour);
            myBehaviour.Notify<RequestAmmoInfoEvent>(ammoRequestEvent);

            // Updates the tag on every availability check, so GetTag follows the currently held
            // weapon.
            SetTag = ammoRequestEvent.PrimaryWeapon.SecondaryLocalizationTag;

            // A non-negative PrimaryAmmoUsed spends primary shots: using 2 with 3 loaded is
            // active, and with 1 it is not. A negative value checks secondary ammo instead.
            if (ammoRequestEvent.PrimaryWeapon.PrimaryAmmoUsed >= 0)
            {
                return ammoRequestEvent.PrimaryWeapon.PrimaryAmmoUsed <= ammoRequestEvent.PrimaryShotCount;
            }
            else
            {
                return ammoRequestEvent.SecondaryAmmoCount > 0;
            }
        }
		
		protected override IOnSelectItemCallback getOnSelectItemCallback()
		{
			return new OnSecondaryShootSelectItemCallback();
		}
    }
}
