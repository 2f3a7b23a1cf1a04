/*
 * Defines a ricochet gun skill asset whose preview bends off walls and whose bullet is given a
 * bounce count. TargetingLine traces the path in world space pass by pass, bouncing off blocking
 * colliders until the bounce allowance, the length budget or a target ends it. It then converts
 * every point into the aim's local frame. OnActivation spawns and sets up a RicochetBullet with
 * gun damage plus the level bonus, plays a muzzle flash and shot sound, and registers the bullet
 * with the SkillControl.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RicochetShot", menuName = "Skills/RicochetShot")]
public class RicochetShot : SkillBase
{
    public GameObject MuzzleFlashPrefab;
    public string MuzzleFlashAnimation;
    public float ShootForce;
    public int[] RicochetCount = new int[2]{2, 3 };
    public int[] DamageBonus = new int[2] {0, 1 };
    public GameObject BulletPrefab;
    public SoundMasterControl.AudioClipSet ShotSoundSet;

    private Quaternion LastInstantiatedRotation;
    public override bool UsesCoroutine
    {
        get
        {
            return true;
        }
    }

    public override int GetDamage(PlayerActor act)
    {
        int totalDMG = act.GetGunDamage();
        totalDMG += CurrentLevel == SkillLevel.LevelOne ? DamageBonus[0] : CurrentLevel == SkillLevel.LevelTwo ? DamageBonus[1] : 0;
        return totalDMG;
    }
    public override Vector3[] TargetingLine(Vector2 startPos, Vector2 direction, float rotationAngle
        , Actor actor)
    {
        List<Vector3> cast = new List<Vector3>();
        float tempDistance = TargetingLineLength;
        Vector2 tempStart = startPos;
        Vector2 tempDir = direction;

        cast.Add(tempStart);
        // LevelOne uses RicochetCount[0]; every other level uses RicochetCount[1].
        int numOfBouces = CurrentLevel == SkillLevel.LevelOne ? RicochetCount[0] : RicochetCount[1];
        int shootableLayer = LayerMask.NameToLayer("ShootableObjects");
        int characterLayer = LayerMask.NameToLayer("Characters");
        int colliderMask = MasksHolder.Instance.ArenaTargetingLineMask | MasksHolder.Instance.CharactersMask | LayerMask.GetMask("Characters", "ShootableObjects");

        bool bounced = false;
        bool ended = false;

        // Each pass casts the full TargetingLineLength from the current point while tempDistance
        // tracks the length left; maxSafety caps the loop at 10 passes.
        float maxCast = TargetingLineLength;
        int maxSafety = 10;
        int current = 0;
        while (tempDistance > 0 && (!ended && current < maxSafety))
        {
            ++current;
            bounced = false;
            RaycastHit2D[] hits = Physics2D.LinecastAll(tempStart, tempStart + tempDir.normalized * maxCast, colliderMask);
            // Hits are read in the array's order and the first deciding one settles the pass: a
            // shootable object or an enemy BodyHead collider ends the path, a blocking collider
            // bounces or ends it, and anything else is passed over.
            for (int i = 0; i < hits.Length; ++i)
            {
                if (hits[i].collider.gameObject.layer == shootableLayer)
                {
                    cast.Add(hits[i].point);
                    ended = true;
                    break;
                }
                // CHEKC IF HIT IS ENEMY OR PLAYER
                else if (hits[i].collider.gameObject.layer == characterLayer)
                {
                    if (string.Compare(hits[i].collider.tag, "BodyHead", true) != 0)
                        continue;
                    MyBehaviour hit = hits[i].collider.GetComponent<MyBehaviour>();
                    if (hit == null)
                        continue;
                    var actorHit = hit.ParentSystemHub.GetComponent<Actor>();
                    // Characters of the aiming actor's own affiliation, and colliders without the
                    // BodyHead tag or a MyBehaviour, do not stop the line.
                    if (actorHit && actorHit.Affiliation != actor.Affiliation)
                    {
                        cast.Add(hits[i].point);
                        ended = true;
                        break;
                    }    
                }
                // CHECK IF PENETRABLE
                else
                {
                    ColliderPenetrableByAmmo pen = hits[i].collider.GetComponent<ColliderPenetrableByAmmo>();
                    // Penetrability is checked for the Player faction, not for the aiming actor's
                    // affiliation.
                    if (pen == null || !pen.CanPenetrate(Actor.Factions.Player))
                    {
                        // CHECK IF CAN BOUNCE MORE
                        if (numOfBouces > 0)
                        {
                            // Example: with 10 units left and a wall at distance 4, tempDistance
                            // becomes 6, the direction is mirrored about the surface normal, and
                            // the next pass starts from the wall point.
                            tempDistance -= hits[i].distance;
                            tempStart = hits[i].point;
                            tempDir = Vector2.Reflect(tempDir.normalized, hits[i].normal.normalized);
                            cast.Add(tempStart);
                            bounced = true;
                            // The start is nudged 0.1 along the new direction so the next linecast
                            // does not meet the same wall at distance zero and bounce in place.
                            tempStart = tempStart + (tempDir * 0.1f);
                            --numOfBouces;
                        }
                        // FREE CASTING
                        else
                        {
                            tempStart = hits[i].point;
                            cast.Add(tempStart);
                            ended = true;
                        }
                        break;
                    }
                }
            }

            if (ended)
                break;
            // A pass with no deciding hit draws the remaining length straight on and sets
            // tempDistance negative to end the loop.
            if (!bounced)
            {
                Vector2 endPos = tempStart + (tempDir * tempDistance);
                cast.Add(endPos);
                tempDistance = -1;
            }
        }

        Vector3[] local = cast.ToArray();

        // Points are made relative to startPos, mirrored in x when aiming left, then rotated by
        // -rotationAngle, so the aim maps to +x; e.g. rotationAngle 90, unflipped, turns (0,5)
        // into (5,0).
        float angle = - rotationAngle;
        bool flip = direction.x < 0;
        angle *= Mathf.Deg2Rad;
        float cosv = Mathf.Cos(angle);
        float sinv = Mathf.Sin(angle);

        for (int i = 0; i < cast.Count; i++)
        {
            Vector2 cp = local[i] - (Vector3)startPos;
            cp.x = flip ? -cp.x : cp.x;
            local[i].x = cp.x * cosv - cp.y * sinv;
            local[i].y = cp.x * sinv + cp.y * cosv;
        }

        return local;
    }

    public override void OnActivation(Vector2 pos, Vector2 direction, SkillControl control)
    {
        base.OnActivation(pos, direction, control);
        float angle = Vector2.Angle(Vector2.right, direction);
        // Vector2.Angle is unsigned, so downward aims become 360 - angle; e.g. (1,-1) gives 45,
        // which becomes 315.
        Quaternion rotation = Quaternion.Euler(0, 0, direction.y > 0 ? angle : 360 - angle);
        GameObject instance = Instantiate(BulletPrefab, pos, rotation);
        control.DepletePrimaryAmmo(1);

        RicochetBullet bullet = instance.GetComponent<RicochetBullet>();
        LastInstantiatedRotation = rotation;
        ColtWeapon colt = control.GetPrimaryWeapon();
        int dmg = colt.DamageDealt + (CurrentLevel == SkillLevel.LevelOne ? DamageBonus[0] : DamageBonus[1]);
        int counter = CurrentLevel == SkillLevel.LevelOne ? RicochetCount[0] : RicochetCount[1];
        // The bullet gets the same bounce count the preview used, and a force along its own right
        // axis scaled by ShootForce.
        bullet.SetupBullet(counter, dmg, instance.transform.right * ShootForce, Actor.Factions.Player);
        Actor actor = control.GetActor();
        // Ignored colliders and target prediction are set only when the control returns an actor.
        if (actor != null)
        {
            bullet.IgnoreColliders.AddRange(actor.GetShotColliderIgnore());
            bullet.PredictTarget(actor.BattleArena);
        }
        instance.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;

        GameObject muzzleFlash = Instantiate(MuzzleFlashPrefab);
        muzzleFlash.transform.parent = MasksHolder.Instance.DynamicObjectsParent.transform;
        muzzleFlash.transform.position = pos;
        muzzleFlash.transform.rotation = rotation;
        DestroyOnAnimationComplete anim = muzzleFlash.GetComponent<DestroyOnAnimationComplete>();
        anim.AnimationName = MuzzleFlashAnimation;
        anim.Play();
        ShotSoundSet.PlaySound(control.SkillSoundSource);
        control.FadeTargetingLine();
        control.AddCameraTargets(new Transform[1]{ bullet.transform });
        control.ObjectExists(bullet); 
    }

    public override bool CanUseSkill(PlayerActor act)
    {
        return base.CanUseSkill(act) && act.CanShoot();
    }

    /// <summary>
    /// Draws the world path in cyan and the local path, shifted back by start, in red for 30
    /// seconds, then pauses the editor with Debug.Break.
    /// </summary>
    public void DebugLine(List<Vector3> casts, Vector3[] local, Vector3 start)
    {
        for (int i = 1; i < casts.Count; i++)
            Debug.DrawLine(casts[i-1], casts[i], Color.cyan, 30, false);
        for (int i = 1; i < local.Length; i++)
            Debug.DrawLine(local[i - 1] + start, local[i] + start, Color.red, 30, false);
        Debug.Break();
    }
}
