/*
 * Defines a piercing gun skill asset that previews and fires a bullet able to pass a
 * level-dependent number of blocking hits. While aiming, TargetingLine linecasts along the aim,
 * spends the pierce allowance on blocking hits, places marker sprites at pierced points and
 * returns a two-point line in the aim's local frame. OnActivation spawns a PiercingBullet with gun
 * damage plus the level bonus, adds a muzzle flash and sound, and hands the bullet to the
 * SkillControl. The PiercingSprites list carries state between calls: selecting, deselecting and
 * firing empty it, and TargetingLine reuses its entries.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PiercingShot", menuName = "Skills/Piercing Shot")]
public class PiercingShot : SkillBase
{
    [Header("Piercing shot properties")]
    [SerializeField] public int[] BonusDamage = new int[2] { 1, 2 };
    [SerializeField] public int[] PenetrationCount = new int[2] { 1, 2 };
    public GameObject PenetrationSpritePrefab;
    public GameObject ShotPrefab;
    public GameObject MuzzleFlashPrefab;
    public string MuzzleFlashAnimation;
    public bool Aiming = false;
    public List<GameObject> PiercingSprites = new List<GameObject>();
    public List<SystemHubBase> PiercedHubs = new List<SystemHubBase>();
    public SoundMasterControl.AudioClipSet ShotSoundSet;

    public override int GetDamage(PlayerActor act)
    {
        int totalDMG = act.GetGunDamage();
        // Any level other than LevelOne or LevelTwo adds nothing; for example gun damage 3 at
        // LevelTwo with the default array gives 3 + 2 = 5.
        totalDMG += CurrentLevel == SkillLevel.LevelOne ? BonusDamage[0] : CurrentLevel == SkillLevel.LevelTwo ? BonusDamage[1] : 0;
        return totalDMG;
    }

    public override void OnSkillSelect()
    {
        base.OnSkillSelect();
        Aiming = true;
        // RemoveAt followed by i-- keeps the index at 0, so entries are taken off the front until
        // the list is empty, destroying each marker that still exists.
        for (int i = 0; i < PiercingSprites.Count; i++)
        {
            GameObject obj = PiercingSprites[i];
            PiercingSprites.RemoveAt(i);
            if (obj != null)
                Destroy(obj);
            i--;
        }
    }

    public override void OnSkillDeselect()
    {
        base.OnSkillDeselect();
        Aiming = false;
        for (int i = 0; i < PiercingSprites.Count; i++)
        {
            GameObject obj = PiercingSprites[i];
            PiercingSprites.RemoveAt(i);
            Destroy(obj);
            i--;
        }
    }

    public override Vector3[] TargetingLine(Vector2 startPos, Vector2 direction, float rotationAngle, Actor act)
    {
        // Number of blocking hits the preview may pass before it stops; levels other than LevelOne
        // and LevelTwo get none.
        int PierceCount = CurrentLevel == SkillLevel.LevelOne ? PenetrationCount[0] : CurrentLevel == SkillLevel.LevelTwo ? PenetrationCount[1] : 0;
        // The line is expressed in the aim's local frame, starting at the origin and running along
        // +x, so only its length is worked out here.
        Vector3[] castCoords = new Vector3[2];
        castCoords[0] = Vector2.zero;
        int usedSprite = 0;
        for (int i = 0; i < PiercingSprites.Count; ++i)
        {
            if (PiercingSprites[i] == null)
                PiercingSprites.RemoveAt(i);
        }

        int colliderMask = MasksHolder.Instance.CharactersMask | MasksHolder.Instance.ArenaTargetingLineMask;
        PiercedHubs.Clear();
        RaycastHit2D[] cast = Physics2D.LinecastAll(startPos, startPos + direction.normalized * TargetingLineLength, colliderMask);
        castCoords[1] = Vector2.right * TargetingLineLength;
        for (int i = 0; i < cast.Length; ++i)
        {
            // The shooter's own active cover collider is skipped, so it never stops the line or
            // uses up a pierce.
            if (act.ActiveCover != null && act.ActiveCover.Collider == cast[i].collider)
                continue;
            // On character layers only a BodyHead-tagged collider counts, and only once per hub:
            // the shooter's own hub, same-affiliation actors and hubs already in PiercedHubs are
            // skipped, so an enemy with several such colliders uses a single pierce.
            if (MasksHolder.Instance.BelongsToLayerMask(cast[i].collider.gameObject, MasksHolder.Instance.CharactersMask))
            {
                if (string.Compare(cast[i].collider.tag, "BodyHead", true) != 0)
                    continue;
                MyBehaviour hit = cast[i].collider.GetComponent<MyBehaviour>();
                if (hit != null && hit.ParentSystemHub == act.ParentSystemHub)
                    continue;
                if (hit == null)
                    continue;
                var actor = hit.ParentSystemHub.GetComponent<Actor>();
                if (actor && act.Affiliation == actor.Affiliation)
                    continue;
                if (PiercedHubs.Contains(hit.ParentSystemHub))
                    continue;

                PiercedHubs.Add(hit.ParentSystemHub);
            }

            ColliderPenetrableByAmmo pen = cast[i].collider.GetComponent<ColliderPenetrableByAmmo>();

            // Any collider without a ColliderPenetrableByAmmo that lets this affiliation through
            // is a blocking hit, whether it is an enemy or scenery.
            if (pen == null || !pen.CanPenetrate(act.Affiliation))
            {
                if (PierceCount > 0)
                {
                    if (Aiming)
                    {
                        // Markers from earlier frames are moved before new ones are instantiated,
                        // so previewing every frame does not keep creating objects.
                        if (usedSprite < PiercingSprites.Count)
                        {
                            PiercingSprites[usedSprite].transform.position = cast[i].point;
                        }
                        else
                        {
                            GameObject inst = Instantiate(PenetrationSpritePrefab, cast[i].point, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
                            PiercingSprites.Add(inst);
                        }
                        usedSprite++;
                    }
                    PierceCount--;
                }
                else
                {
                    // With no pierces left the line ends here; at LevelOne with one pierce, the
                    // first blocking hit gets a marker and the second sets the length to its
                    // distance.
                    castCoords[1] = Vector2.right * cast[i].distance;
                    break;
                }
            }
        }
        // The i-- in the increment cancels ++i, so i stays at usedSprite while RemoveAt shifts
        // later entries down; the loop ends once only the markers placed this frame remain.
        for (int i = usedSprite; i < PiercingSprites.Count; i--, ++i)
        {
            GameObject obj = PiercingSprites[i];
            if (obj != null)
                Destroy(obj);
            PiercingSprites.RemoveAt(i);
        }

        return castCoords;
    }


    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        ColtWeapon coltRef = control.GetPrimaryWeapon();
        // Builds a signed z angle from the aim: Acos gives 0 to 180 degrees and the sign of y
        // picks the half, e.g. (-1,-1) gives angle 135 and y -1, so 180 + 45 = 225, the same
        // heading as -135.
        float angle = Mathf.Acos(direction.normalized.x) * Mathf.Rad2Deg;
        float y = direction.y > 0 ? 1 : -1;
        Quaternion rotation = Quaternion.Euler(0, 0, direction.x > 0 ? y * angle : 180 + (180 - angle) * -y);
        GameObject instance = Instantiate(ShotPrefab, pos, rotation);
        control.DepletePrimaryAmmo(1);
        PiercingBullet bullet = instance.GetComponent<PiercingBullet>();
        bullet.ammoType = Ammo.DamageType.SkillWeapon;
        // Unlike GetDamage, every level other than LevelOne uses index 1 here.
        bullet.Damage = coltRef.DamageDealt + (CurrentLevel == SkillLevel.LevelOne ? BonusDamage[0] : BonusDamage[1]);
        bullet.PiercesLeft = CurrentLevel == SkillLevel.LevelOne ? PenetrationCount[0] : PenetrationCount[1];
        bullet.MovementForce = instance.transform.right * coltRef.ShotForce;
        bullet.Timeline.rigidbody2D.AddForce(bullet.MovementForce, ForceMode2D.Force);
        bullet.Faction = Actor.Factions.Player;
        instance.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        Actor a = control.GetActor();
        bullet.IgnoreColliders.AddRange(a.GetShotColliderIgnore());
        bullet.PredictTarget(a.BattleArena);

        if (coltRef.CameraShakePreset != string.Empty)
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ShakeUsingPreset(coltRef.CameraShakePreset);

        GameObject muzzleFlash = Instantiate(MuzzleFlashPrefab);
        muzzleFlash.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        muzzleFlash.transform.position = pos;
        muzzleFlash.transform.rotation = rotation;
        DestroyOnAnimationComplete anim = muzzleFlash.GetComponent<DestroyOnAnimationComplete>();
        anim.AnimationName = MuzzleFlashAnimation;
        anim.Play();
        ShotSoundSet.PlaySound(control.SkillSoundSource);
        control.AddCameraTargets(new Transform[1] { bullet.transform });
        control.ObjectExists(bullet);
        control.FadeTargetingLine();
        // Firing ends aiming and removes every marker; the same i--, ++i pattern keeps i at 0
        // until the list is empty.
        Aiming = false;
        for (int i = 0; i < PiercingSprites.Count; i--, ++i)
        {
            GameObject obj = PiercingSprites[i];
            if (obj != null)
                Destroy(obj);
            PiercingSprites.RemoveAt(i);
        }
    }

    public override bool CanUseSkill(PlayerActor act)
    {
        return base.CanUseSkill(act) && act.CanShoot();
    }
}
