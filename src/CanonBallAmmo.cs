/*
 * A cannonball that reacts only to a trigger tagged TargetZoneTag. It damages that zone's
 * ExplosiveHealth and then explodes. Exploding runs the area damager, removes the movement
 * component and swaps the projectile sprite for the explosion animation. When the animation
 * completes, it marks the arena's DynamiteExploded and destroys the object. OnShotDestroy runs
 * after the base OnDestroy.
 */
using UnityEngine;

public class CanonBallAmmo : ThrowableExplosiveAmmo {
    public string TargetZoneTag;
    public SpriteRenderer ProjectileRenderer;

    public BattleSystemHub Battle {
        // Write-only; it forwards to the inherited Arena that Explode uses.
        set {
            Arena = value;
        }
    }

    public override void OnTriggerEnter2D(Collider2D other) {
        // Case-sensitive tag match. Every other collider is ignored.
        if (string.Compare(other.tag, TargetZoneTag) == 0) {
            ExplosiveHealth health = other.GetComponent<ExplosiveHealth>();
            if (health != null) {
                health.Damage(Damage);
            }

            Explode(null);
        }
    }

    public override void OnDestroy() {
        base.OnDestroy();

        if(OnShotDestroy != null) {
            OnShotDestroy(this);
        }
    }

    public override void Explode(BattleSystemHub battle = null) {
        if (Damager != null) {
            Damager.BattleArena = Arena;
            Damager.Damage = this.Damage;
            Damager.DealDamage();
        }

        MoveForceSolvedObject movement = GetComponent<MoveForceSolvedObject>();
        // Removing the movement component leaves the ball where it exploded.
        Destroy(movement);
        MeshRenderer animationGraphics = ExplosionAnimation.GetComponent<MeshRenderer>();
        animationGraphics.enabled = true;
        ProjectileRenderer.enabled = false;
        // Alpha 1 makes the explosion skeleton fully visible. The rotation reset draws it
        // unrotated, whatever the ball's heading was.
        ExplosionAnimation.Skeleton.A = 1;
        ExplosionAnimation.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        ExplosionAnimation.state.SetAnimation(0, ExplosionAnimationName, false);
        ExplosionSoundSource.Play();
        // Destruction waits for the explosion animation's Complete event.
        ExplosionAnimation.state.Complete += delegate {
            if (Arena != null) {
                Arena.DynamiteExploded = true;
            }
            Destroy(gameObject);
        };
    }
}
