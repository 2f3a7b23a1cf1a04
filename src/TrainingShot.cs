/*
 * A fired shot that calls ConfirmHit and destroys itself when its lifetime ends or when it hits
 * something. On trigger contact it passes through actors and occupied covers on its own side and
 * damages any others by Dmg. An empty cover or a non-actor stops it only if that object's layer is
 * in HitMask.
 */
using UnityEngine;

public class TrainingShot : MonoBehaviour {
    public delegate void Confirmation();
    public int Dmg;
    public float TimeToLive;
    public Confirmation ConfirmHit;

    public bool PlayerShot;

    public LayerMask HitMask;

    private float TimeStamp;

    public void Start() {
        // Real time since startup ignores the time scale, so the lifetime keeps running while time
        // is scaled.
        TimeStamp = Time.realtimeSinceStartup;
    }

    public void Update() {
        if ((Time.realtimeSinceStartup - TimeStamp) > TimeToLive) {
            ConfirmHit();
            Destroy(gameObject);
        }
    }
    
    public void OnTriggerEnter2D(Collider2D collision) {
        Actor_Mockup act = collision.gameObject.GetComponent<Actor_Mockup>();
        if (act != null) {
            // Player shots skip the player, and other shots skip enemies.
            if (act is PlayerActor_Mockup && PlayerShot
                ||
                act is EnemyActor_Mockup && !PlayerShot) {
                return;
            }
            act.ModifyHealth(-Dmg);
            ConfirmHit();
            Destroy(gameObject);
        } else {
            Cover_Mockup cov = collision.gameObject.GetComponent<Cover_Mockup>();
            if (cov != null && cov.Used != null) {
                if ((PlayerShot && cov.Used is PlayerActor_Mockup)
                    ||
                    ((!PlayerShot) && cov.Used is EnemyActor_Mockup)) {
                    return;
                }
                cov.ModifyHealth(-Dmg);
                ConfirmHit();
                // Destroy takes effect later in the frame, so zeroing Dmg makes any further
                // contacts before then deal no damage.
                Dmg = 0;
                Destroy(gameObject);
            } else {
                // Turns the object's layer into a bit so it can be tested against HitMask.
                int layerMask = 1 << collision.gameObject.layer;
                if ((layerMask & HitMask.value) > 0) {
                    ConfirmHit();
                    Destroy(gameObject);
                }
            }
        }
    }
}
