/*
 * Defines a shotgun skill asset that fires a spread of short-lived pellets at once. OnActivation
 * goes straight to AnimationCallbackActivation, which spawns the level's pellet count at random
 * angles inside the cone. Each pellet gets a randomised force and a shared GroupExistanceQuery,
 * and afterwards a muzzle flash and sound play and all pellets are passed to the SkillControl. The
 * query counts down on each OnItemDestroy call and fires its AfterDestruction callback when the
 * count reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ShotgunShot", menuName = "Skills/ShotgunShot")]
public class ShotgunShot : SkillBase
{
    public GameObject PelletPrefab;
    public float ShootForce;
    public float ConeSpread = 20;
    public int[] NumberOfPellets = new int[2] { 4, 6 };
    public int Damage = 1;
    public float TimeToLive = 0.4f;
    public SoundMasterControl.AudioClipSet ShotSoundSet;
    public Sprite ConeSprite;
    public GameObject MuzzleFlashPrefab;
    public string MuzzleFlashAnimation;

    public override int GetDamage(PlayerActor act)
    {
        // Returns the flat per-pellet Damage, whatever the level or gun.
        return Damage;
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        AnimationCallbackActivation(pos, direction, control);
    }

    public override void AnimationCallbackActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.AnimationCallbackActivation(pos, direction, control);
        // angle is measured from whichever horizontal faces the aim and then given the sign of y,
        // so it stays within -90 to 90; e.g. (-1,1) gives 45.
        float angle = direction.x > 0 ? Vector2.Angle(Vector2.right, direction) : Vector2.Angle(Vector2.left, direction);
        int amount = CurrentLevel == SkillLevel.LevelOne ? NumberOfPellets[0] : NumberOfPellets[1];
        GroupExistanceQuery groupAction = new GroupExistanceQuery();
        groupAction.ObjectCount = amount;

        angle *= direction.y < 0 ? -1 : 1;
        Ammo[] ammos = new Ammo[amount];
        Transform[] ammosTrans = new Transform[amount];
        for (int i = 0; i < amount; i++)
        {
            // Each pellet deviates up to ConeSpread degrees either way; when aiming left, 180 -
            // randomAngle mirrors it, so 45 becomes 135.
            float randomAngle = Random.Range(-ConeSpread, ConeSpread) + angle;

            Quaternion rotation = Quaternion.Euler(0, 0, direction.x > 0 ? randomAngle : 180 - randomAngle);

            GameObject instance = Instantiate(PelletPrefab, pos, rotation);
            Bullet bullet = instance.GetComponent<Bullet>();
            bullet.ammoType = Ammo.DamageType.SkillWeapon;
            bullet.SourceDamager = BattleSystemHub.CurrentDamager.Player;
            bullet.ExistenceQuery = groupAction;
            bullet.TimeToLiveSeconds = TimeToLive;
            // Random.Range with int arguments returns -50 to 49, so each pellet's force varies
            // around ShootForce.
            bullet.SetupBullet(Damage, instance.transform.right * (ShootForce + Random.Range(-50, 50)), Actor.Factions.Player);
            instance.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
            ammos[i] = bullet;
            ammosTrans[i] = bullet.transform;
            Actor actor = control.GetActor();
            if (actor)
            {
                ammos[i].IgnoreColliders.AddRange(actor.GetShotColliderIgnore());
                bullet.PredictTarget(actor.BattleArena);
            }
        }

        Quaternion rotation2 = Quaternion.Euler(0, 0, direction.x > 0 ? angle : 180 + angle);
        GameObject muzzleFlash = Instantiate(MuzzleFlashPrefab);
        muzzleFlash.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        muzzleFlash.transform.position = pos;
        muzzleFlash.transform.rotation = rotation2;
        DestroyOnAnimationComplete anim = muzzleFlash.GetComponent<DestroyOnAnimationComplete>();
        anim.AnimationName = MuzzleFlashAnimation;
        anim.Play();
        ShotSoundSet.PlaySound(control.SkillSoundSource);

        control.AddCameraTargets(ammosTrans);
        control.ObjectExists(groupAction, ammos);
        ShotSoundSet.PlaySound(control.SkillSoundSource);
    }

    public override Sprite GetSpriteTargeting()
    {
        return ConeSprite;
    }

    public class GroupExistanceQuery
    {
        public int ObjectCount;
        public Ammo.BulletAction AfterDestruction;

        public void OnItemDestroy()
        {
            --ObjectCount;
            // With ObjectCount set to the pellet count, the callback fires on the call that takes
            // the count to zero; 4 pellets fire it on the fourth call.
            if (ObjectCount <= 0)
            {
                if (AfterDestruction != null)
                    AfterDestruction(null);
            }

        }

    }
}
