/*
 * Throws a knife projectile that carries stun and poison values on top of the revolver's damage
 * and launch force. The ThrowableKnife applies the physics push itself, and this override neither
 * calls the base firing hook nor shakes the camera.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "KnifeWeapon", menuName = "Weapons/Knife Weapon")]
public class KnifeThrowWeapon : ColtWeapon
{
    [Header("Knife properties")]
    public int Stun;
    public int PoisonDamage;
    public int PoisonDuration;
    public override Transform OnWeaponFire(Vector3 originPoint, Actor.Factions faction, Quaternion rotation, bool shake = false)
    {
        GameObject go = Instantiate(ShotPrefab, originPoint, rotation);

        ThrowableKnife knife = go.GetComponent<ThrowableKnife>();
        knife.Stun = Stun;
        knife.PoisonDamage = PoisonDamage;
        knife.PoisonDuration = PoisonDuration;
        knife.ThrowKnife(DamageDealt, go.transform.right * ShotForce, faction);

        go.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        return go.transform;
    }
}
