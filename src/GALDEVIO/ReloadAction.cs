/*
 * Reload action asset that is active when an ammo query event reports either the primary shots or
 * the secondary ammo below its maximum.
 */
using UnityEngine;
using GALDEVIO.UI;

namespace GALDEVIO
{
    [CreateAssetMenu(fileName = "EmptyAction", menuName = "Actions/ReloadAction")]
    public class ReloadAction : ActionBase
    {
        public override bool IsActive(MyBehaviour myBehaviour)
        {
            AmmoInfoEventContext ammoRequestEvent = new AmmoInfoEventContext(myBehaviour);
            myBehaviour.Notify<RequestAmmoInfoEvent>(ammoRequestEvent);

            // For example, primary 6 of 6 with secondary 2 of 3 gives true, while both full gives
            // false.
            return ammoRequestEvent.PrimaryShotCount < ammoRequestEvent.MaxPrimaryShot ||
                ammoRequestEvent.SecondaryAmmoCount < ammoRequestEvent.MaxSecondaryAmmo;
        }

        protected override IOnSelectItemCallback getOnSelectItemCallback()
        {
            return new OnReloadActionEventCallback();
        }
    }
}
