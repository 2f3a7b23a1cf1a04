/*
 * Moves a sniper scope toward the player's collider centre each fixed step and fires when it gets
 * within MinFiringDist, fading the scope in as it closes. Entering the area starts that loop;
 * leaving stops it and fades the scope out. The player's death ends the loop through Alive, and a
 * respawn restarts it after 2.5 seconds if the area is still active. FollowCoroutine and
 * HidingCoroutine hold the running coroutines so each start can stop earlier ones first.
 */
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class SniperMechanicSystemHub : SystemHub
{
    public Transform OriginPoint;
    public Transform ScopePosition;

    [Range(0.1f, 10)]
    public float MinSpeed = 0.1f;
    public float MaxSpeed = 10;
    public float MaxSpeedDistance = 10;

    public float MinVisibilityDistance = 1;
    public float MinFiringDist = 0.5f;
    public float ProjectileOriginDistance = 20;
    
    public ColtWeapon UsedWeapon;

    public float FiringInterval = 0.8f;
    
    public SpriteRenderer SniperScopeSprite;
    public AudioSource WeaponSoundSource;

    private bool Active;
    private bool Alive = true;

    private Coroutine FollowCoroutine;
    private Coroutine HidingCoroutine;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnterExit, this);
        Subscribe<PlayerDiesEvent>(OnParentDies);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    private void OnRespawn(EventContextBase context)
    {
        Alive = true;
        if (Active)
        {
            FollowCoroutine = StartCoroutine(StartStalkDelayed());
        }
    }
    
    private void OnParentDies(EventContextBase context)
    {
        Alive = false;
        if (HidingCoroutine != null) StopCoroutine(HidingCoroutine);
    }

    private void OnAreaEnterExit(EventContextBase context)
    {
        var ctx = context as AreaEventContext;

        if (ctx.IsEntering)
        {
            Active = true;
            // Stopping both handles first keeps a second stalk loop or a running fade from
            // competing with the new loop.
            if (FollowCoroutine != null) StopCoroutine(FollowCoroutine);
            if (HidingCoroutine != null) StopCoroutine(HidingCoroutine);
            FollowCoroutine = StartCoroutine(StalkPlayerAndShoot());
        }
        else
        {
            Active = false;
            if (FollowCoroutine != null) StopCoroutine(FollowCoroutine);
            if (HidingCoroutine != null) StopCoroutine(HidingCoroutine);

            Color col = SniperScopeSprite.color;

            HidingCoroutine = StartCoroutine(HideScope());
        }
    }

    public void Shoot()
    {
        Vector2 originToScope = ScopePosition.position - OriginPoint.position;
        Vector2 actualOriginPoint = OriginPoint.position;
        
        float distance = originToScope.magnitude;
        originToScope.Normalize();

        // The projectile starts at most ProjectileOriginDistance from the scope along the
        // origin-to-scope line; with the origin 30 units away and that distance at 20, the start
        // moves 10 units toward the scope.
        if (distance > ProjectileOriginDistance)
        {
            var newDist = distance - ProjectileOriginDistance;
            actualOriginPoint += originToScope * newDist;
        }
        
        // Acos of the dot with Vector2.right gives 0 to 180 degrees, and a downward direction is
        // mirrored, so (0, -1) gives 90 and then 270.
        float angle = Mathf.Acos(Vector2.Dot(originToScope, Vector2.right)) * Mathf.Rad2Deg;
        angle = originToScope.y >= 0 ? angle : 360 - angle;
        
        Quaternion rot = Quaternion.Euler(0, 0, angle);

        Transform projectile =
            UsedWeapon.OnWeaponFire(actualOriginPoint, Actor.Factions.Enemy, rot, false);
        var ammoComponent = projectile.GetComponent<Ammo>();
        ammoComponent.SourceDamager = BattleSystemHub.CurrentDamager.Enemy;
        
        if (UsedWeapon.CameraShakePreset != string.Empty)
        {
            ProCamera2DShake.Instance.ShakeUsingPreset(UsedWeapon.CameraShakePreset);
        }

        UsedWeapon.ShotSounds.PlaySound(WeaponSoundSource);
    }

    public IEnumerator HideScope()
    {
        float alpha = SniperScopeSprite.color.a;

        Color col = SniperScopeSprite.color;
 
        while (alpha > 0)
        {
            col.a = alpha;
            SniperScopeSprite.color = col;
            yield return new WaitForFixedUpdate();
            // Alpha drops 0.02 per fixed update, so from 0.7 the fade takes about 35 steps, and
            // the assignment after the loop leaves it at exactly 0.
            alpha -= 0.02f;
        }
        
        //Now it's a guaranteed blend out
        col.a = 0;
        SniperScopeSprite.color = col;

    }

    public IEnumerator StartStalkDelayed()
    {
        yield return Timeline.WaitForSeconds(2.5f);

        if (FollowCoroutine != null) StopCoroutine(FollowCoroutine);
        if (HidingCoroutine != null) StopCoroutine(HidingCoroutine);
        FollowCoroutine = StartCoroutine(StalkPlayerAndShoot());
    }
    
    public IEnumerator StalkPlayerAndShoot()
    {
        Color col = SniperScopeSprite.color;

        // Alive is read once per pass, so a death ends the loop only after any pending firing
        // wait.
        while (Active && Alive)
        {
            Vector2 direction = (Vector2)(GameControl.Instance.Player.PlayerCollider.bounds.center - ScopePosition.position);
            
            float dist = direction.magnitude;

            if (dist <= MinFiringDist)
            {
                Shoot();
                col.a = 0.7f;
                SniperScopeSprite.color = col;
                HidingCoroutine = StartCoroutine(HideScope());
                
                yield return Timeline.WaitForSeconds(FiringInterval);
            }
            else
            {
                // Speed rises linearly from MinSpeed at distance 0 to MaxSpeed at MaxSpeedDistance
                // and stays at MaxSpeed beyond; with 0.1, 10 and 10, a distance of 5 gives 5.05.
                float speed = dist > MaxSpeedDistance
                    ? MaxSpeed
                    : (dist / MaxSpeedDistance) * (MaxSpeed - MinSpeed) + MinSpeed;
                
                direction.Normalize();

                float maxMinDiff = MaxSpeedDistance - MinVisibilityDistance;
                // Alpha is 1 within MinVisibilityDistance, 0 beyond MaxSpeedDistance and linear
                // between; with 1 and 10, a distance of 5.5 gives 4.5 / 9 = 0.5, and the clamp
                // keeps the result in 0..1.
                float alpha = dist <= MinVisibilityDistance
                    ? 1
                    : dist > MaxSpeedDistance
                        ? 0
                        : (MaxSpeedDistance - dist) / maxMinDiff;
                alpha = Mathf.Clamp01(alpha);
                
                col.a = alpha;
                SniperScopeSprite.color = col;
                
                ScopePosition.position = (Vector2) ScopePosition.position
                                         + direction * speed * Timeline.fixedDeltaTime;
                
                yield return new WaitForFixedUpdate();
            }
        }
    }
}
