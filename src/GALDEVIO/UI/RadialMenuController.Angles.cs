using UnityEngine;

namespace GALDEVIO.UI
{
    public partial class RadialMenuController
    {
        /// <summary>
        /// Turns a pointer direction into the selector's Z angle, counter-clockwise from up in 0 to
        /// 360 (up 0, left 90, down 180, right 270), and the content tilt axis, the cross product
        /// of the unit direction with the view axis: up gives (1, 0, 0), right gives (0, -1, 0).
        /// A zero direction gives angle 0 and no tilt.
        /// </summary>
        internal static void getAngles(Vector2 direction, out float angle, out Vector3 cross)
        {
            if (direction.sqrMagnitude < 1e-8f)
            {
                angle = 0f;
                cross = Vector3.zero;
                return;
            }

            Vector2 unit = direction.normalized;
            angle = Mathf.Atan2(-unit.x, unit.y) * Mathf.Rad2Deg;
            angle = angle < 0 ? angle + 360f : angle;
            cross = Vector3.Cross(new Vector3(unit.x, unit.y, 0f), Vector3.forward);
        }
    }
}
