using UnityEngine;
namespace GALDEVIO
{
    /// <summary>
    /// Event raised to notify the game that the player has purchased a gun from the gun shop.
    /// </summary>
    public class OnGunBoughtEvent : EventBase
    {

    }
    
    

    public class OnGunBoughtEventContext : EventContextBase
    {
        /// <summary>
        /// Event context for the <see cref="OnGunBoughtEvent"/>.
        /// </summary>
        /// <param name="eventSource">The object that raised the event.</param>
        /// <param name="boughtWeapon">The weapon that the player bought.</param>
        public OnGunBoughtEventContext(MyBehaviour eventSource, ColtWeapon boughtWeapon) : base(eventSource)
        {
            // Readonly, so receivers cannot swap the bought weapon.
            BoughtWeapon = boughtWeapon;
        }

        /// <summary>
        /// The weapon that the player bought.
        /// </summary>
        public readonly ColtWeapon BoughtWeapon;
    }

}
