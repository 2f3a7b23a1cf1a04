/*
 * Lowers a stomper by DropDistance over DropTime, rests, then raises it back over RaiseTime, all
 * in one coroutine, with IsRunning blocking overlapping runs. While it drops, its damage collider
 * is enabled. Area-enter events from that collider damage the entering object and push any object
 * with a ForceSolver sideways, away from the stomper. The stomper's own box collider is turned off
 * while pushed objects are inside and turned back on once all of them have left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StomperMechanism : MyBehaviour
{
    public BoxCollider2D DamageCollider;
    public SoundMasterControl.AudioClipSet ImpactSoundSets;
    public AudioSource ObjectSoundSource;

    /// <summary>
    /// The first BoxCollider2D on this object; DrawGizmo also uses it for the preview size.
    /// </summary>
    private BoxCollider2D ObstacleCollider;
    /// <summary>
    /// Local position at Start; every move is computed as an offset from it rather than added step
    /// by step.
    /// </summary>
    private Vector2 OriginalPlace;
    [HideInInspector]
    public bool IsRunning = false;
    public float DropTime = 1.0f;
    public float DropDistance = 4.0f;
    public float RaiseTime = 1.0f;
    public float RestTime = 1.0f;

    public int Damage = 2;
    public float PushForce = 10.0f;

    private List<ForceSolver> ForceControllers = new List<ForceSolver>();

    public override void Start()
    {
        base.Start();
        OriginalPlace = transform.localPosition;
        ObstacleCollider = gameObject.GetComponent<BoxCollider2D>();
    }

    public void OnDrawGizmosSelected()
    {
        DrawGizmo();
    }

    /// <summary>
    /// Clears IsRunning along with the coroutine, since a stopped run that left the flag set would
    /// keep Stomp blocked.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();
        IsRunning = false;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ObjectEntersOrExitsAreaEvent>(OnObjectEntersExits);
    }

    private void OnObjectEntersExits(EventContextBase context)
    {
        AreaEventContext parsedContext = context as AreaEventContext;
        // Area events arrive from every source, so only those raised by the damage collider's
        // object are handled.
        if (parsedContext.Source.gameObject == DamageCollider.gameObject)
        {
            ForceSolver newControll = parsedContext.ObjectCollider.GetComponent<ForceSolver>();
            if (parsedContext.IsEntering)
            {
                Health enemyHp = parsedContext.ObjectCollider.GetComponent<Health>();
                enemyHp.Damage(Damage, transform.position, Ammo.DamageType.MeleeWeapon, false);
                if (newControll != null)
                {
                    ObstacleCollider.enabled = false;
                    ForceControllers.Add(newControll);
                    Vector2 direction = (transform.position - parsedContext.ObjectCollider.transform.position);
                    // Pushes away from the stomper: an object on its right gives a negative x
                    // difference and is pushed right. Example: PushForce 10 gives (±10, 1), which
                    // dividing by a 0.02 step turns into (±500, 50).
                    direction = direction.x < 0 ? Vector2.right : Vector2.left;
                    direction.y = 0.1f;
                    direction *= PushForce;
                    newControll.AddAcceleration(direction / Timeline.fixedDeltaTime, ForceSolver.ForceTypes.Continuous, 0, false);
                }
            }
            else
            {
                if (newControll != null)
                {
                    ForceControllers.Remove(newControll);
                }  
                // The obstacle collider returns only after every pushed object has left.
                if (ForceControllers.Count <= 0)
                {
                    ObstacleCollider.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Ignored while a stomp is already running.
    /// </summary>
    public void Stomp()
    {
        if (!IsRunning)
        {
            StartCoroutine(MoveStomper());
            IsRunning = true;
        }
    }

    public void DrawGizmo()
    {
        BoxCollider2D myColl = GetComponent<BoxCollider2D>();
        Vector2 center = myColl.offset + (Vector2)transform.position + Vector2.down * DropDistance;

        Color oldColor = Gizmos.color;
        Gizmos.color = new Color(0, 0.5f, 1.0f, 0.5f);
        Gizmos.DrawCube(center, myColl.size);
        DrawArrow(center);
        Gizmos.color = oldColor;
    }

    public void DrawArrow(Vector2 center)
    {
        Gizmos.color = new Color(0.5f, 1.0f, 1.0f, 0.75f);
        Gizmos.DrawLine(transform.position, center);
        float angle = 20.0f * (Mathf.PI / 180);
        Vector2 direction = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
        Gizmos.DrawLine(center, center + (direction));
        direction.x = -direction.x;
        Gizmos.DrawLine(center, center + (direction));
        return;
    }

    public IEnumerator MoveStomper()
    {
        // Example: DropDistance 4 over DropTime 1 is 4 units per second, or 0.08 units per 0.02
        // step, for about 50 steps.
        float speed = DropDistance / DropTime; 
        float time = 0.0f;
        DamageCollider.enabled = true;
        while (time < DropTime)
        {
            time += Timeline.fixedDeltaTime;
            Vector2 vecDelta = new Vector2(0, time * speed);
            // The last step can run past DropTime, so the offset is clamped to DropDistance.
            if (vecDelta.magnitude > DropDistance)
            {
                vecDelta = vecDelta.normalized * DropDistance;
            }
            transform.localPosition = OriginalPlace - vecDelta;
            yield return new WaitForFixedUpdate();
        }
        // Damage can happen only during the drop; the collider stays off through the rest and the
        // raise.
        DamageCollider.enabled = false;
        ImpactSoundSets.PlaySound(ObjectSoundSource);
        yield return Timeline.WaitForSeconds(RestTime);
        speed = DropDistance / RaiseTime;
        time = 0.0f;
        while (time < RaiseTime)
        {
            time += Timeline.fixedDeltaTime;
            float tmp = time * speed;
            if (tmp > DropDistance)
            {
                tmp = DropDistance;
            }
            // The offset shrinks from DropDistance to 0, returning the stomper to OriginalPlace.
            Vector2 vecDelta = new Vector2(0, DropDistance - tmp);
            transform.localPosition = OriginalPlace - vecDelta;
            yield return new WaitForFixedUpdate();
        }

        // Cleared only after the full raise, so the next Stomp waits until the whole cycle has
        // finished.
        IsRunning = false;
    }
}
