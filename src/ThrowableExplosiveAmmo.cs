/*
 * Defines a thrown projectile that can detonate on its first solid contact. On detonation it
 * shakes the camera and deals area damage through a child damager. It then swaps the burning
 * animation for a one-shot explosion and destroys itself when that animation completes. The
 * Exploded flag stops contact triggers from detonating it twice, and an assigned arena is told at
 * detonation through UnregisterDynamite and on completion through DynamiteExploded.
 * SetupSkillProperties is an empty hook for subclasses.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Component = UnityEngine.Component;
using Spine.Unity;
using UnityEngine;

public class ThrowableExplosiveAmmo : Ammo
{
    [Header("Throwable explosive specifics")]
    [Tooltip("Should the object explode on collision?")]
    public bool ExplodeOnContact;
    [Tooltip("Delay before this throwable item explodes. Negative values mean it won't be timed.")]
    public int ExplosionDelay = 1;
    [Tooltip("Sound of the explosion. BOOOM!")]
    public AudioSystem.SoundBundle ExplosionSoundBundle;
    public AudioSource ExplosionSoundSource;
    [Tooltip("Shake preset name when using ProCamera2D.")]
    public string CameraShakePresetName = "Dynamite";

    [Header("Animation stuff")]
    [Tooltip("Object that holds Spine's Skeleton Animation script for Burning")]
    public SkeletonAnimation BurningAnimation;
    [Tooltip("Object that holds Spine's Skeleton Animation script for Explosion")]
    public SkeletonAnimation ExplosionAnimation;
    [Tooltip("Name of the explosion animation")]
    public string ExplosionAnimationName = "animation";

    #region Privates:
    public ForceSolver Force;
    public BattleArenaAreaDamager Damager;
    bool Exploded;
    public BattleSystemHub Arena;
    #endregion

    public override void Start()
    {
        base.Start();
        // The damager is looked up among the children at start so it is available before any
        // collision can call Explode.
        Damager = gameObject.GetComponentInChildren<BattleArenaAreaDamager>();
        #region Animation stuff

        //Set alpha to zero
        ExplosionAnimation.Skeleton.A = 0;

        #endregion
    }

    public virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (Exploded)
            return;
        if (ExplodeOnContact)
        {
            // Turns the layer index into a mask bit to test against CharactersMask; layer 8
            // becomes 256.
            int colliderLayer = 1 << other.gameObject.layer;
            // Listed colliders, other triggers and characters do not set it off; only solid,
            // non-character colliders do.
            if (IgnoreColliders.Contains(other) || other.isTrigger || (colliderLayer & (int)MasksHolder.Instance.CharactersMask) > 0)
                return;
            Explode();
        }
    }

    public virtual void Explode(BattleSystemHub battle = null)
    {
        Exploded = true;
        ProCamera2DShake.Instance.ShakeUsingPreset(CameraShakePresetName);
        if (Arena != null)
        {
            Arena.UnregisterDynamite(this);
        }

        if (Damager != null)
        {
            if (Arena != null)
            {
                Damager.BattleArena = Arena;
            }
            // Damage and source are copied at detonation time, so changes made after the throw
            // still apply.
            Damager.Damage = Damage;
            Damager.SourceDamager = SourceDamager;
            Damager.DealDamage();
        }

        if (BurningAnimation != null)
        {
            BurningAnimation.gameObject.SetActive(false);
        }
        // The alpha was zeroed at start, and restoring it shows the explosion skeleton.
        ExplosionAnimation.Skeleton.A = 1f;

        // Resets the rotation to none so the blast is drawn upright however the explosive spun in
        // flight.
        ExplosionAnimation.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        ExplosionAnimation.state.SetAnimation(0, ExplosionAnimationName, false);
        ExplosionSoundSource.Play();

        // The handler runs when any animation on this state completes; it sets the arena's
        // DynamiteExploded flag, then destroys the object.
        ExplosionAnimation.state.Complete += (_) =>
        {
            if (Arena != null)
            {
                Arena.DynamiteExploded=true;
            }
            Destroy(gameObject);
            return;
        };
    }

    /// <summary>
    /// Empty by default; SmokeBombAmmo overrides it to apply skill values.
    /// </summary>
    public virtual void SetupSkillProperties(HoneyBombSkill skill, Actor actor)
    {

    }
}
