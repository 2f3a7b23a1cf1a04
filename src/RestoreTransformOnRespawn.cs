/*
 * Records the object's world position, rotation and local scale once at Start and writes all three
 * back whenever a RespawnStartsEvent arrives, so each respawn returns the object to its starting
 * pose.
 */
using UnityEngine;

public class RestoreTransformOnRespawn : MyBehaviour
{
    private Vector3 OriginalPosition;
    private Quaternion OriginalRotation;
    private Vector3 OriginalLocalScale;

    public override void Start()
    {
        base.Start();
        OriginalPosition = transform.position;
        OriginalRotation = transform.rotation;
        OriginalLocalScale = transform.localScale;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<RespawnStartsEvent>(OnRespawnStarts);
    }

    private void OnRespawnStarts(EventContextBase context)
    {
        transform.position = OriginalPosition;
        transform.rotation = OriginalRotation;
        transform.localScale = OriginalLocalScale;
    }
}
