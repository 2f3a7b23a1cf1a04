/*
 * Runs a looping coroutine that fires a scripted burst of bullets while ShootingEnabled is set,
 * then waits Interval before the next burst. Area events from children switch ShootingEnabled, and
 * leaving the area also returns the skeleton to its idle animation. The loop is stopped on disable
 * and restarted on enable, with ShootCor preventing two loops from running at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurretSystemHub : SystemHub
{
    public ColtWeapon Weapon;

    public bool ShootingEnabled;
    public float Interval;
    public bool FacedRight;
    public Transform GunTip;
    public Spine.Unity.SkeletonAnimation Skeleton;
    public string IdleAnimation;
    public string ShootingAnimation;

    [Header("Audio")]
    public AudioSource Source;
    public SoundMasterControl.AudioClipSet ShootingSounds;

    bool IsIdle;
    Coroutine ShootCor = null;

    [System.Serializable]
    public class ShotPosition
    {
        public float Offset;
        public float AccuracyOffset;
        public float WaitInterval;
    }

    public List<ShotPosition> ShotsInfo;

    public override void Start()
    {
        base.Start();
        IsIdle = false;
        Skeleton.AnimationState.SetAnimation(0, IdleAnimation, true);

        // Start and OnEnable both try to start the loop, and the null check keeps a single loop
        // running when both run.
        if (ShootCor == null)
            ShootCor = StartCoroutine(ShootCoroutine());
    }
    public override void OnDisable()
    {
        base.OnDisable();
        // Clearing the handle lets OnEnable start a fresh loop later.
        StopAllCoroutines();
        ShootCor = null;
    }
    public override void OnEnable()
    {
        base.OnEnable();
        if(ShootCor == null)
        ShootCor = StartCoroutine(ShootCoroutine());
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEnter, this);
    }
    private void OnObjectEnter(EventContextBase context)
    {
        AreaEventContext c = context as AreaEventContext;

        if(c.IsEntering)
        {
            ShootingEnabled = true;
        }
        else
        {
            ShootingEnabled = false;
            SetIdle();
        }
    }

    public void ShootBullet(ShotPosition info)
    {
        // Example: Offset 10 and AccuracyOffset 2 give an angle between 8 and 12 degrees; facing
        // left mirrors it to between 168 and 172.
        float addition = Random.Range(-info.AccuracyOffset, info.AccuracyOffset) + info.Offset;
        Quaternion r = Quaternion.Euler(0, 0, FacedRight ? addition : 180 - addition);
        Transform t = Weapon.OnWeaponFire(GunTip.position, Actor.Factions.Enemy, r, false);
        Ammo a = t.GetComponent<Ammo>();
        // The transform returned by the weapon must carry an Ammo component, which is then marked
        // as enemy damage.
        a.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
    }

    void SetIdle()
    {
        if (!IsIdle)
        {
            IsIdle = true;
            Skeleton.AnimationState.SetAnimation(0, IdleAnimation, true);
        }
    }

    void SetShooting()
    {
        if (IsIdle)
        {
            IsIdle = false;
            Skeleton.AnimationState.SetAnimation(0, ShootingAnimation, true);
        }
    }

    public IEnumerator ShootCoroutine()
    {
        while (true)
        {
            if (!ShootingEnabled)
            {
                // While shooting is off, the loop checks again once per physics step.
                yield return new WaitForFixedUpdate();
                continue;
            }

            // The sprite is flipped to match FacedRight at the start of every burst, keeping its y
            // and z scale.
            Vector3 scale = transform.localScale;
            if (FacedRight)
            {
                transform.localScale = new Vector3(Mathf.Abs(scale.x), scale.y, scale.z);
            }
            else
            {
                transform.localScale = new Vector3(-Mathf.Abs(scale.x), scale.y, scale.z);
            }

            for (int i = 0; i < ShotsInfo.Count; i++)
            {
                // Leaving the area cuts a burst short between shots.
                if (!ShootingEnabled)
                    break;

                SetShooting();
                ShootBullet(ShotsInfo[i]);
                Log("Gatling is shooting instruction number " + i);
                ShootingSounds.PlaySound(Source);
                yield return Timeline.WaitForSeconds(ShotsInfo[i].WaitInterval);
            }

            SetIdle();

            // Skipping the Interval wait here lets a new entry start shooting at the next check
            // instead of after a full pause.
            if (!ShootingEnabled)
            {
                continue;
            }
            yield return Timeline.WaitForSeconds(Interval);
        }
    }
}
