/*
 * Defines a skill asset whose damage is the flat Damage value at any level; on activation it hands
 * BulletCount to the secondary skill control's counter.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GatlingSkill", menuName = "Skills/Gatling")]
public class GatlingAceSkill : SkillBase
{
    public Transform BulletPrefab;
    public int BulletCount = 9;
    public int Damage = 1;
    public float ShotForce = 1000;
    public string CameraShakePreset = string.Empty;

    public override int GetDamage(PlayerActor act)
    {
        return Damage;
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SecondarySkillControl control)
    {
        base.OnActivation(pos, direction, control);
        control.SetCounterFill(BulletCount);
    }
}
