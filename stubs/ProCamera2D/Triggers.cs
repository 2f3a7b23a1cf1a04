// Stand-in for ProCamera2D's BaseTrigger and ProCamera2DTriggerBoundaries (not ProCamera2D): each frame a trigger checks whether its
// TriggerTarget (else the camera targets' mid-point) is inside its collider's bounds (else the rectangle its transform spans)
// and calls EnteredTrigger/ExitedTrigger on the change.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class BaseTrigger : BasePC2D
    {
        public Transform TriggerTarget;

        protected bool _insideTrigger;

        protected override void Awake()
        {
            base.Awake();
        }

        protected virtual void EnteredTrigger() { }

        protected virtual void ExitedTrigger() { }

        internal override void EngineUpdate(float deltaTime)
        {
            Vector2 point;
            if (!TargetPoint(out point)) return;
            bool inside = Contains(point);
            if (inside && !_insideTrigger)
            {
                _insideTrigger = true;
                EnteredTrigger();
            }
            else if (!inside && _insideTrigger)
            {
                _insideTrigger = false;
                ExitedTrigger();
            }
        }

        bool TargetPoint(out Vector2 point)
        {
            point = Vector2.zero;
            if (TriggerTarget != null) { point = TriggerTarget.position; return true; }
            ProCamera2D cam = Cam;
            if (cam == null) return false;
            bool hasX, hasY;
            if (!cam.TargetsMidPoint(out point, out hasX, out hasY)) return false;
            if (!hasX) point.x = cam.transform.position.x;
            if (!hasY) point.y = cam.transform.position.y;
            return true;
        }

        bool Contains(Vector2 p)
        {
            Collider2D col = GetComponent<Collider2D>();
            if (col != null && col.enabled)
            {
                Bounds b = col.bounds;
                return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
            }
            Vector3 c = transform.position, s = transform.localScale;
            return Mathf.Abs(p.x - c.x) <= Mathf.Abs(s.x) * .5f && Mathf.Abs(p.y - c.y) <= Mathf.Abs(s.y) * .5f;
        }
    }

    public class ProCamera2DTriggerBoundaries : BaseTrigger, IPositionOverrider
    {
        public bool AreBoundariesRelative = true;
        public bool UseTopBoundary = true, UseBottomBoundary = true, UseLeftBoundary = true, UseRightBoundary = true;
        public float TopBoundary = 10f, BottomBoundary = -10f, LeftBoundary = -10f, RightBoundary = 10f;

        public int POOrder { get; set; } = 1000;

        // Writes these boundaries (offset by this transform when relative) into the camera's numeric boundaries.
        protected override void EnteredTrigger()
        {
            base.EnteredTrigger();
            ProCamera2DNumericBoundaries nb = Cam != null ? Cam.GetComponent<ProCamera2DNumericBoundaries>() : null;
            if (nb == null) return;
            Vector3 o = AreBoundariesRelative ? transform.position : Vector3.zero;
            nb.UseTopBoundary = UseTopBoundary; nb.TopBoundary = TopBoundary + o.y;
            nb.UseBottomBoundary = UseBottomBoundary; nb.BottomBoundary = BottomBoundary + o.y;
            nb.UseLeftBoundary = UseLeftBoundary; nb.LeftBoundary = LeftBoundary + o.x;
            nb.UseRightBoundary = UseRightBoundary; nb.RightBoundary = RightBoundary + o.x;
        }

        /// <summary>
        /// The position passes through unchanged. ProCamera2D's trigger boundaries ease the camera
        /// into the new boundaries over a transition, which this stub skips because EnteredTrigger
        /// writes the boundaries at once.
        /// </summary>
        public Vector3 OverridePosition(float deltaTime, Vector3 originalPosition) { return originalPosition; }
    }
}
