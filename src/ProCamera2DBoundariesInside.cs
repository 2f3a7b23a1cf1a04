/*
 * Changes the scene's ProCamera2DNumericBoundaries while the trigger target is inside. On entry it
 * snapshots the four numeric boundaries, then overwrites each side whose Use flag is set with this
 * trigger's value. On exit, ExitChange chooses which sides are restored from that snapshot. Start
 * must have found the boundaries component; without it, both handlers return at once.
 */
using System;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

/// <summary>
/// This script will respond to OnTriggerEnter/Stay/Exit events and change the boundaries of a CameraTarget.
/// You can use this script with any collider by changing its Is Trigger option to true.
/// </summary>
public class ProCamera2DBoundariesInside : BaseTrigger
{
    /// <summary>
    /// Each Use flag decides whether the matching value replaces the camera boundary on entry, and
    /// under RevertChangedByThis, whether that side is restored on exit.
    /// </summary>
    public bool UseTopBoundaries = false;
    public float TopBoundary = 0F;
    public bool UseBottomBoundaries = false;
    public float BottomBoundary = 0F;
    public bool UseLeftBoundaries = false;
    public float LeftBoundary = 0F;
    public bool UseRightBoundaries = false;
    public float RightBoundary = 0F;

    /// <summary>
    /// Holds the four boundaries as they were at the latest entry.
    /// </summary>
    [Serializable]
    public class Quadruple
    {
        public float top;
        public float bottom;
        public float left;
        public float right;
    }

    //Properties to control behaiour to the boundaries after exiting the trigger.
    public enum ExitBehaviour { Keep, Revert, RevertChangedByThis, RevertUnchanged }
    /// <summary>
    /// Keep changes nothing on exit, since the switch has no case for it. Revert restores all four
    /// sides, and RevertChangedByThis restores only the flagged sides. RevertUnchanged restores any
    /// side whose current value still roughly equals this trigger's value, flagged or not.
    /// </summary>
    [Tooltip("Should the changes be reverted to original values on exit?")]
    public ExitBehaviour ExitChange = ExitBehaviour.Keep;
    /// <summary>
    /// Stays null until the first entry, so an exit before any entry returns without changes.
    /// </summary>
    Quadruple OriginalInfo;
    ProCamera2DNumericBoundaries NumericBoundaries;

    //Set's a reference to the Numberator Boundries script in the scene
    public void Start()
    {
        // Takes the first active instance found, or null when the scene has none.
        NumericBoundaries = UnityEngine.Object.FindObjectOfType<ProCamera2DNumericBoundaries>();
    }

    //When triggered.
    protected override void EnteredTrigger()
    {
        base.EnteredTrigger();
        if (NumericBoundaries == null)
        {
            return;
        }
        // Update values.
        if (OriginalInfo == null)
        {
            OriginalInfo = new Quadruple();
        }
        // The snapshot is retaken on every entry, so a second entry without an exit records the
        // already-changed values, and a later revert restores those.
        OriginalInfo.top = NumericBoundaries.TopBoundary;
        OriginalInfo.bottom = NumericBoundaries.BottomBoundary;
        OriginalInfo.left = NumericBoundaries.LeftBoundary;
        OriginalInfo.right = NumericBoundaries.RightBoundary;

        if (UseTopBoundaries)
            NumericBoundaries.TopBoundary = TopBoundary;

        if (UseBottomBoundaries)
            NumericBoundaries.BottomBoundary = BottomBoundary;

        if (UseLeftBoundaries)
            NumericBoundaries.LeftBoundary = LeftBoundary;

        if (UseRightBoundaries)
            NumericBoundaries.RightBoundary = RightBoundary;
    }

    //On exiting, if revert, restore old values.
    protected override void ExitedTrigger()
    {
        base.ExitedTrigger();
        if (NumericBoundaries == null || OriginalInfo == null)
        {
            return;
        }
        switch (ExitChange)
        {
            case ExitBehaviour.Revert:
                NumericBoundaries.TopBoundary = OriginalInfo.top;
                NumericBoundaries.BottomBoundary = OriginalInfo.bottom;
                NumericBoundaries.LeftBoundary = OriginalInfo.left;
                NumericBoundaries.RightBoundary = OriginalInfo.right;
                break;
            case ExitBehaviour.RevertChangedByThis:
                if (UseTopBoundaries)
                    NumericBoundaries.TopBoundary = OriginalInfo.top;

                if (UseBottomBoundaries)
                    NumericBoundaries.BottomBoundary = OriginalInfo.bottom;

                if (UseLeftBoundaries)
                    NumericBoundaries.LeftBoundary = OriginalInfo.left;

                if (UseRightBoundaries)
                    NumericBoundaries.RightBoundary = OriginalInfo.right;
                break;

            case ExitBehaviour.RevertUnchanged:
                // A side that another script has since moved is left alone, unless it happens to
                // equal this trigger's value; for example, an unflagged TopBoundary of 0 with a
                // camera top of 0 is still reset to the snapshot.
                if (Mathf.Approximately(NumericBoundaries.TopBoundary, TopBoundary))
                    NumericBoundaries.TopBoundary = OriginalInfo.top;

                if (Mathf.Approximately(NumericBoundaries.BottomBoundary, BottomBoundary))
                    NumericBoundaries.BottomBoundary = OriginalInfo.bottom;

                if (Mathf.Approximately(NumericBoundaries.LeftBoundary, LeftBoundary))
                    NumericBoundaries.LeftBoundary = OriginalInfo.left;

                if (Mathf.Approximately(NumericBoundaries.RightBoundary, RightBoundary))
                    NumericBoundaries.RightBoundary = OriginalInfo.right;
                break;
        }
    }

}
