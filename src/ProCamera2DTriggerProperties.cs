/*
 * On trigger entry, pushes the horizontal and vertical follow switches, their smoothness and an
 * overall offset onto the ProCamera2D camera. Exit only logs. Awake points the trigger at the
 * object tagged Player when no target is set in the inspector.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

/// <summary>
/// This trigger responds to the player or target entering a trigger by updating the camera properties
/// </summary>
public class ProCamera2DTriggerProperties : BaseTrigger
{
    //Name that cna be sued for debugging
    public static string TriggerName = "Camera Properties Trigger";

    //property that represents if the camera is plotting its movment horizontally or verticaly
    [System.Serializable]
    public class CameraProperties
    {
        [Header("Follow X and Y")]
        public CameraFollowProperties FollowHorizontal;
        public CameraFollowProperties FollowVertical;
        [Header("Overall Offset")]
        public float OffsetX;
        public float OffsetY;
    }
    /// <summary>
    /// Follow decides whether the camera tracks this axis, and FollowSmoothness is copied only when
    /// Follow is true.
    /// </summary>
    [System.Serializable]
    public class CameraFollowProperties
    {
        public bool LimitCamDistance = false;
        public bool LimitSpeed = false;
        public bool Follow = true;
        public float FollowSmoothness = 0.15f;
        public float CamDistance = 0.2f;
        public float MaxSpeed = 0.2f;
    }

    [Header("Custom Trigger Setup")]
    public bool EnableLogging = false;

    [Header("Bundle of Camera Properties to Set")]
    public CameraProperties PropertiesToSet;

    //grabs the hero reference
    protected override void Awake()
    {
        base.Awake();
        // Fills only a target left empty, and requires an object tagged Player to exist when Awake
        // runs.
        if (TriggerTarget == null)
            TriggerTarget = GameObject.FindGameObjectWithTag("Player").transform;
    }
    //When entering, update camera properties
    protected override void EnteredTrigger()
    {
        base.EnteredTrigger();
        Log("Entering: " + name);

        // Follow is written unconditionally; when it is false, the camera keeps whatever
        // smoothness an earlier trigger set for that axis.
        ProCamera2D.Instance.FollowHorizontal = PropertiesToSet.FollowHorizontal.Follow;
        if (PropertiesToSet.FollowHorizontal.Follow)
        {
            ProCamera2D.Instance.HorizontalFollowSmoothness = PropertiesToSet.FollowHorizontal.FollowSmoothness;
            if (PropertiesToSet.FollowHorizontal.LimitCamDistance)
            {
            }
            if (PropertiesToSet.FollowHorizontal.LimitSpeed)
            {
            }
        }

        // Same order as the horizontal axis: the switch first, then smoothness only when
        // following.
        ProCamera2D.Instance.FollowVertical = PropertiesToSet.FollowVertical.Follow;
        if (PropertiesToSet.FollowVertical.Follow)
        {
            ProCamera2D.Instance.VerticalFollowSmoothness = PropertiesToSet.FollowVertical.FollowSmoothness;
            if (PropertiesToSet.FollowVertical.LimitCamDistance)
            {
            }
            if (PropertiesToSet.FollowVertical.LimitSpeed)
            {
            }
        }

        // Written on every entry, so zero values reset any earlier offset to (0, 0).
        ProCamera2D.Instance.OverallOffset = new Vector2(PropertiesToSet.OffsetX, PropertiesToSet.OffsetY);
    }

    //Print Status
    protected override void ExitedTrigger()
    {
        base.ExitedTrigger();
        Log("Exitting: " + name);
    }

    //debugging
    protected void Log(object message)
    {
        // Output appears only when EnableLogging is set, prefixed with the name and instance ID.
        if (EnableLogging) Debug.Log("[" + name + " " + GetInstanceID() + "] " + message);
    }
}
