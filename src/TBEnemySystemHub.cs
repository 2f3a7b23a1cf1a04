/*
 * Enemy system hub that forwards camera, bullet-camera and killer-touch events and caches the
 * enemy's Health and EnemyActor.
 */
using UnityEngine;

public class TBEnemySystemHub :SystemHub
{
    [HideInInspector]
    public Health EnemyHealth;
    [HideInInspector]
    public EnemyActor Actor;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        ForwardEvent<CameraFocusTargetEvent>(this);
        ForwardEvent<BulletCameraCallbackEvent>(this);
        ForwardEvent<ObjectTouchesKillerEvent>(this);
    }

    public override void Start ()
    {
        base.Start();
        // GetComponentInChildren also searches this object; each second lookup runs only when the
        // first finds nothing.
        EnemyHealth = GetComponentInChildren<Health>();
        if (EnemyHealth == null)
        {
            EnemyHealth = GetComponent<Health>();
        }
        Actor = GetComponent<EnemyActor>();
        if (Actor == null)
        {
            Actor = GetComponentInChildren<EnemyActor>();
        }
    }
}
