/*
 * Weapon pickup item that hands its configured Weapon to the player's weapon controls, choosing
 * the primary, explosive or melee slot by the weapon's runtime type.
 */
using UnityEngine;



[CreateAssetMenu(fileName = "ChestWeaponGeneric", menuName = "Items/Weapon")]
public class ChestWeaponItem : Item
{
	public WeaponBase Weapon;

    public override void OnItemPickUp(PlayerSystemHub player)
    {
        base.OnItemPickUp(player);

        // The type checks run in order and the first match wins; a null Weapon matches none of
        // them and falls through to the log.
        if(Weapon is ColtWeapon)
        {
            player.WeaponControls.PickPrimaryWeapon(Weapon as ColtWeapon);
        }
        else if(Weapon is DynamiteWeaponBasic)
        {
            player.WeaponControls.PickExplosiveWeapon(Weapon as DynamiteWeaponBasic);
        }
        else if(Weapon is MeleeWeaponBasic)
        {
            player.WeaponControls.PickMeleeWeapon(Weapon as MeleeWeaponBasic);
        }
        else
        {
            Debug.Log("No weapon detected.");
        }
    }

}
