/*
 * Implements a single-shot pistol skill. TargetingLine computes an aim line that stops at the
 * first blocking collider. On activation it spawns a bullet rotated to the aim direction, pushes
 * it with a force, and plays a muzzle flash and a shot sound.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Derringer", menuName = "Skills/Derringer")]
public class Deringer : SkillBase
{
    [Header("Derringer Properties")]
    public int DamageLevelOne = 1;
    public int DamageLevelTwo = 2;
    public float ShootForce = 1000;
    public GameObject ShotPrefab;
    public GameObject MuzzleFlashPrefab;
    public string MuzzleFlashAnimation;
    public AudioSystem.SoundBundle ShotSound;
    public SoundMasterControl.AudioClipSet ShotSoundSet;

    public override int GetDamage(PlayerActor act)
    {
        // NotLearned and any level beyond LevelTwo give 0.
        return CurrentLevel == SkillLevel.LevelOne ? DamageLevelOne : (CurrentLevel == SkillLevel.LevelTwo ? DamageLevelTwo : 0);
    }

    public override Vector3[] TargetingLine(Vector2 startPos, Vector2 direction, float rotationAngle, Actor act)
    {
        // Points lie along the local +x axis: ret[0] is the origin and ret[1] the end, at full
        // length unless a hit shortens it.
        Vector3[] ret = new Vector3[2];
        ret[0] = Vector2.zero;
        RaycastHit2D[] hits = Physics2D.LinecastAll(startPos, startPos + direction.normalized * TargetingLineLength, MasksHolder.Instance.CharactersMask | MasksHolder.Instance.ArenaTargetingLineMask);
        ret[1] = Vector2.right * TargetingLineLength;

        for (int i = 0; i < hits.Length; i++)
        {
            // The shooter's own active cover never blocks its line.
            if (act.ActiveCover != null && act.ActiveCover.Collider == hits[i].collider)
                continue;

            if (MasksHolder.Instance.BelongsToLayerMask(hits[i].collider.gameObject, MasksHolder.Instance.CharactersMask))
            {
                // Among character colliders, only those tagged BodyHead (case-insensitive) can
                // stop the line. A hit on the shooter's own hub, one without MyBehaviour, or one
                // on a same-faction actor is passed over.
                if (string.Compare(hits[i].collider.tag, "BodyHead", true) != 0)
                    continue;
                MyBehaviour coll = hits[i].collider.GetComponent<MyBehaviour>();

                if (coll != null && coll.ParentSystemHub == act.ParentSystemHub)
                    continue;

                if (coll == null)
                    continue;

                Actor colAct = coll.ParentSystemHub.GetComponent<Actor>();
                if (colAct && act.Affiliation == colAct.Affiliation)
                    continue;
            }

            // Any remaining collider stops the line at its hit distance unless the shooter's
            // faction can penetrate it. E.g. an enemy head 4 units away gives an end point of (4,
            // 0).
            ColliderPenetrableByAmmo pen = hits[i].collider.GetComponent<ColliderPenetrableByAmmo>();
            if (pen == null || !pen.CanPenetrate(act.Affiliation))
            {
                ret[1] = Vector2.right * hits[i].distance;
                break;
            }
        }
        return ret;
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        // Turns the direction into a z rotation: an is 0 to 180 degrees from +x and h is the sign
        // of y. For (-1, -1), an is 135 and h is -1, giving 180 + 45 = 225, which equals -135.
        float an = Mathf.Acos(direction.normalized.x) * Mathf.Rad2Deg;
        float h = direction.y > 0 ? 1 : -1;
        Quaternion q = Quaternion.Euler(0, 0, direction.x > 0 ? h * an : 180 - (180 - an) * h);
        GameObject go = Instantiate(ShotPrefab, pos, q);
        Bullet bull = go.GetComponent<Bullet>();
        bull.SourceDamager = BattleSystemHub.CurrentDamager.Player;
        bull.ammoType = Ammo.DamageType.SkillWeapon;
        Actor master = control.GetActor();
        if (master != null)
        {
            bull.IgnoreColliders.AddRange(master.GetShotColliderIgnore());
        }
        if(master.BattleArena != null)
        {
            master.BattleArena.CheckForColliderIgnore(bull, master);
        }
        // Applied once in Force mode along the bullet's rotated right axis.
        bull.MovementForce = go.transform.right * ShootForce;
        bull.Timeline.rigidbody2D.AddForce(bull.MovementForce, ForceMode2D.Force);
        bull.Faction = Actor.Factions.Player;
        // The fired bullet deals 2 at LevelTwo and 1 at every other level.
        bull.Damage = CurrentLevel == SkillLevel.LevelTwo ? 2 : 1;
        bull.PredictTarget(master.BattleArena);
        go.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

        // The flash is placed and rotated like the shot and plays the named animation.
        GameObject flash = GameObject.Instantiate(MuzzleFlashPrefab);
        flash.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        flash.transform.position = pos;
        flash.transform.rotation = q;
        DestroyOnAnimationComplete desFlash = flash.GetComponent<DestroyOnAnimationComplete>();
        desFlash.AnimationName = MuzzleFlashAnimation;
        desFlash.Play();
        ShotSoundSet.PlaySound(control.SkillSoundSource);

        // Registers the bullet with the control for camera tracking and lifetime before the aim
        // line fades.
        control.AddCameraTargets(new Transform[] { bull.transform });
        control.ObjectExists(bull);
        control.FadeTargetingLine();
    }
}
