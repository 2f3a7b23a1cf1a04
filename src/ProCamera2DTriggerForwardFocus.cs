/*
 * On trigger entry, copies every setting in PropertiesToSet onto the ProCamera2DForwardFocus
 * component of the ProCamera2D camera, including whether that component is enabled. Exit only
 * logs. Awake points the trigger at the object tagged Player when no target is set in the
 * inspector.
 */
using System;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

/// <summary>
/// This Trigger responds to the player entering into a trigger by updateing the ProCamera2DForwardFocus Object
/// </summary>
public class ProCamera2DTriggerForwardFocus : BaseTrigger
{
    public static string TriggerName = "Forward Focus Trigger";

    [Serializable]
    public class ForwardFocusProperties
    {
        /// <summary>
        /// Lower bound of each focus slider's inspector range; TopFocus and BottomFocus start at
        /// it.
        /// </summary>
        const float EPSILON = 0.001f;
        public bool Enabled = true;
        public bool Progressive = true;
        public float SpeedMultiplier = 1f;
        public float TransitionSmoothness = .5f;

        public bool MaintainInfluenceOnStop = true;
        [Range(EPSILON, .5f)]
        public float LeftFocus = .3f;
        [Range(EPSILON, .5f)]
        public float RightFocus = .3f;
        [Range(EPSILON, .5f)]
        public float TopFocus = EPSILON;
        [Range(EPSILON, .5f)]
        public float BottomFocus = EPSILON;
    }

    [Header("Custom Trigger Setup")]
    public bool EnableLogging = false;

    [Header("Forward Focus properties to change")]
    public ForwardFocusProperties PropertiesToSet;

    /// <summary>
    /// Grab the player object
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Fills only a target left empty, and requires an object tagged Player to exist when Awake
        // runs.
        if (TriggerTarget == null)
            TriggerTarget = GameObject.FindGameObjectWithTag("Player").transform;
    }

    //Called when th eplayer enters the trigger
    protected override void EnteredTrigger()
    {
        base.EnteredTrigger();

        Log("Entering ForwardFocus Trigger: " + name);

        // Looked up on every entry; when the camera has no such component, the only result is a
        // log line.
        ProCamera2DForwardFocus forwardFocus = ProCamera2D.Instance.GetComponent<ProCamera2DForwardFocus>();
        if (forwardFocus != null)
        {
            // Enabled toggles the component itself, so a trigger can switch forward focus off
            // entirely.
            forwardFocus.enabled = PropertiesToSet.Enabled;
            forwardFocus.Progressive = PropertiesToSet.Progressive;
            forwardFocus.SpeedMultiplier = PropertiesToSet.SpeedMultiplier;
            forwardFocus.TransitionSmoothness = PropertiesToSet.TransitionSmoothness;
            forwardFocus.MaintainInfluenceOnStop = PropertiesToSet.MaintainInfluenceOnStop;
            forwardFocus.LeftFocus = PropertiesToSet.LeftFocus;
            forwardFocus.RightFocus = PropertiesToSet.RightFocus;
            forwardFocus.TopFocus = PropertiesToSet.TopFocus;
            forwardFocus.BottomFocus = PropertiesToSet.BottomFocus;
        }
        else
        {
            Log("No ForwardFocus component found, doing nothing");
        }
    }

    //Print Status
    protected override void ExitedTrigger()
    {
        base.ExitedTrigger();
        Log("Exitting: " + name);
    }

    //Debugging
    protected void Log(object message)
    {
        // Prefixes the name and instance ID so same-named triggers can be told apart; nothing
        // prints unless EnableLogging is set.
        if (EnableLogging) Debug.Log("[" + name + " " + GetInstanceID() + "] " + message);
    }
}
