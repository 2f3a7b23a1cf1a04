/*
 * Primary shot action asset whose damage is the primary weapon's DamageDealt and which is active
 * while an ammo query reports at least one primary shot.
 */
using UnityEngine;
using GALDEVIO.UI;

namespace GALDEVIO
{
	[CreateAssetMenu(fileName = "EmptyAction", menuName = "Actions/ShootAction")]
    public class ShootAction : ActionBase
    {        
        public override int GetDamage(PlayerActor actor)
        {
            // Ignores the serialized damage field and reads the actor's weapon instead.
            return actor.PrimaryWeapon.DamageDealt;
        }

        /// <summary>
        /// this query exist for optional check resource availibility for a PlayerActor action (e.g. PlayerActor.AmmoInStock == N>0)
        /// </summary>
        /// <returns></returns>
        public override bool IsActive(MyBehaviour myBehaviour)
        {
            AmmoInfoEventContext ammoRequestEvent = new AmmoInfoEventContext(myBehaviour);
            myBehaviour.Notify<RequestAmmoInfoEvent>(ammoRequestEvent);

            // Logs the hub's object name on every availability check.
            Debug.Log(myBehaviour.ParentSystemHub.gameObject.name);
            return ammoRequestEvent.PrimaryShotCount > 0;
        }

        protected override IOnSelectItemCallback getOnSelectItemCallback()
        {
            return new OnShootSelectItemCallback();
        }
    }
}
