/*
 * Moves this object at a constant velocity in steps of 0.04 seconds while a wall-of-death phase
 * runs, and carries each listed transform along with it. Each listed transform is pinned to an
 * edge of the main camera's orthographic view, or to the object itself, plus an offset. Events
 * drive the loop: wall start records a reset point 3 units left of the current position and starts
 * the loop, wall end stops it, and respawn start moves the object back to the recorded point.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class ConstantCameraMovement : MyBehaviour
{
    /// <summary>
    /// Edge of the camera view that a following object sits on; Center gets no shift because the
    /// switch has no case for it and docking stays zero.
    /// </summary>
    public enum Docking
    {
        Top,
        Left,
        Right,
        Bottom,
        Center
    }

    /// <summary>
    /// TargetTransform must be set, since MovingMethod writes its position on every step.
    /// </summary>
    [Serializable]
    public class TargetFollowingInfo
    {
        public Transform TargetTransform;
        public Docking PivotPoint;
        public Vector2 offset;
    }

    [Tooltip("How much will the object move per second.")]
    public Vector2 Speed;
    [Tooltip("How often should the position be updated.")]
    public float Interval;
    [Tooltip("List of objects that should follow the movement.")]
    public List<TargetFollowingInfo> FollowingObjects;

    /// <summary>
    /// Handle of the running movement loop, kept so OnWallOfDeathEnd can stop it.
    /// </summary>
    Coroutine Coroutine;
    /// <summary>
    /// Respawn point: 3 units left of where the object stood at Start or at the latest wall start.
    /// </summary>
    Vector3 InitialPosition;
    Camera MainCamera;

    public override void Start()
    {
        base.Start();
        InitialPosition = transform.position;
        InitialPosition.x -= 3;
        // Cached for MovingMethod, so the loop relies on Start having run and on a camera tagged
        // MainCamera existing.
        MainCamera = Camera.main;
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<WallOfDeathStartsEvent>(OnWallOfDeathStart);
        Subscribe<WallOfDeathEndsEvent>(OnWallOfDeathEnd);
        Subscribe<RespawnStartsEvent>(OnRespwanStarts);
    }
    private void OnRespwanStarts(EventContextBase context)
    {
        transform.position = InitialPosition;
    }
    void OnWallOfDeathStart(EventContextBase context)
    {
        InitialPosition = transform.position;
        InitialPosition.x = InitialPosition.x - 3;
        // The handle is overwritten on each start, so OnWallOfDeathEnd stops only the most
        // recently started loop.
        Coroutine = StartCoroutine(MovingMethod());
    }
    void OnWallOfDeathEnd(EventContextBase context)
    {
        StopCoroutine(Coroutine);
    }

    public IEnumerator MovingMethod()
    {
        while (true)
        {

            // Calculate Screen size
            Vector2 ScreenSize = new Vector2(MainCamera.aspect * MainCamera.orthographicSize, MainCamera.orthographicSize);

            // Distance for one 0.04 s step, so Speed is in units per second; for example, Speed
            // (5, 0) gives 0.2 units per step and 5 units per second.
            Vector2 update = Speed * 0.04f;

            // Update object position
            transform.localPosition = new Vector3(transform.localPosition.x + update.x, transform.localPosition.y + update.y);

            // Update objects that are following
            for (int i = 0; i < FollowingObjects.Count; ++i)
            {
                // ScreenSize holds half the view's width and height, because orthographicSize is
                // half the view height; with size 5 and aspect 16/9 it is about (8.89, 5).
                var docking = Vector2.zero;
                switch (FollowingObjects[i].PivotPoint)
                {
                    case Docking.Top:
                    case Docking.Bottom:
                        // Top adds the half-height and Bottom subtracts it, placing the follower
                        // on that edge relative to this object's world position.
                        docking.y = FollowingObjects[i].PivotPoint == Docking.Top ? ScreenSize.y : -ScreenSize.y;
                        break;
                    case Docking.Left:
                    case Docking.Right:
                        // Right adds the half-width and Left subtracts it.
                        docking.x = FollowingObjects[i].PivotPoint == Docking.Right ? ScreenSize.x : -ScreenSize.x;
                        break;
                }

                // Move Object
                FollowingObjects[i].TargetTransform.position = new Vector3(transform.position.x + docking.x + FollowingObjects[i].offset.x, transform.position.y + docking.y + FollowingObjects[i].offset.y);
            }


            // The wait matches the 0.04 multiplier above, so each second of waiting moves the
            // object by Speed.
            yield return new WaitForSeconds(0.04f);
        }
    }
}
