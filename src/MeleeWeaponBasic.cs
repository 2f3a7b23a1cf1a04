/*
 * Weapon asset holding only a melee damage value; all firing behaviour is inherited from
 * WeaponBase.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Knife", menuName = "Weapons/Melee Weapon")]
public class MeleeWeaponBasic : WeaponBase
{
    public int Damage;
}
