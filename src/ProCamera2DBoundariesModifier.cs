/*
 * On trigger entry, applies each listed entry in list order; each entry writes one side's enable
 * flag and value onto a ProCamera2DTriggerBoundaries component. This class adds nothing on exit,
 * so the changes stay. When two entries name the same target and side, the later one wins.
 */
using System;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class ProCamera2DBoundariesModifier : BaseTrigger
{

    [Serializable]
    public class BoundariesTriggerData
    {
        /// <summary>
        /// Must be set, because SetValues writes to it without a null check.
        /// </summary>
        public ProCamera2DTriggerBoundaries Target;
        public BoundaryTypes Type;
        public Boolean Enabled;
        public float Value;
        /// <summary>
        /// Type selects which flag-and-value pair is written; for example, Left with Enabled true
        /// and Value -4 sets UseLeftBoundary to true and LeftBoundary to -4.
        /// </summary>
        public void SetValues()
        {
            switch (Type)
            {
                case BoundaryTypes.Top:
                    Target.UseTopBoundary = Enabled;
                    Target.TopBoundary = Value;
                    break;
                case BoundaryTypes.Bottom:
                    Target.UseBottomBoundary = Enabled;
                    Target.BottomBoundary = Value;
                    break;
                case BoundaryTypes.Left:
                    Target.UseLeftBoundary = Enabled;
                    Target.LeftBoundary = Value;
                    break;
                case BoundaryTypes.Right:
                    Target.UseRightBoundary = Enabled;
                    Target.RightBoundary = Value;
                    break;
            }
        }
    }

    public enum BoundaryTypes { Top, Bottom, Left, Right };
    public List<BoundariesTriggerData> TargetsToChange;

    protected override void EnteredTrigger()
    {
        base.EnteredTrigger();
        for (int i = 0; i < TargetsToChange.Count; i++)
        {
            TargetsToChange[i].SetValues();
        }
    }
}
