/*
 * Turns a radial input direction into a smoothed selector rotation and reports which half of the
 * circle the selector points at. Awake hooks the parent screen controller's show and hide events,
 * and it listens for DOARadialEvent only between those two. Each radial event eases
 * currentSelectorAngle toward the target angle, rotates the selector, and fires the left or right
 * focus callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.DeadOrAlive
{
    public partial class RadialDeadOrAliveController : MyBehaviour
    {
        /// <summary>
        /// These fire on every radial update, not only when the side changes, so a listener gets
        /// repeated calls while the pointer stays on one half.
        /// </summary>
        public System.Action OnLeftOptionFocused;
        public System.Action OnRightOptionFocused;

        [SerializeField]
        private Transform selectorTran;

        [SerializeField]
        private Image lightCircleImg;

        [SerializeField]
        private float rotationSmoothTime;

        private float currentSelectorAngle;
        /// <summary>
        /// SmoothDampAngle reads and writes this velocity on each call, so it has to persist
        /// between updates for the easing to stay continuous.
        /// </summary>
        private float selectorRotationRefVelocity;

        public override void Awake()
        {
            base.Awake();

            DeadOrAliveScreenController controller = this.gameObject.GetComponentInParent<DeadOrAliveScreenController>();
            controller.OnScreenEnabled += onScreenEnabled;
            controller.OnScreenDisabled += onScreenDisabled;
        }

        private void onScreenEnabled()
        {
            Subscribe<DOARadialEvent>(onMousePositionChanged, false);
        }

        private void onScreenDisabled()
        {
            Unsubscribe<DOARadialEvent>(onMousePositionChanged, false);
        }

        private void onMousePositionChanged(EventContextBase context)
        {
            RadialMenuPositionEventContext a = context as RadialMenuPositionEventContext;
            updateRadialMenuPosition(a.RadialPosition);
        }

        private void setSelectorTransformAngle(float angle)
        {
            selectorTran.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
        }

        private void updateRadialMenuPosition(Vector2 radialDirection)
        {
            float angle;
            Vector3 cross;
            getAngles(radialDirection, out angle, out cross);

            // Eases toward the target using the stored velocity, then wraps the result into (-360,
            // 360). The next line lifts negative values, so -30 becomes 330 and the angle ends up
            // in [0, 360).
            currentSelectorAngle = Mathf.SmoothDampAngle(currentSelectorAngle, angle, 
                ref selectorRotationRefVelocity, rotationSmoothTime) % 360;
            currentSelectorAngle = currentSelectorAngle < 0 ? 360 + currentSelectorAngle : currentSelectorAngle;

            setSelectorTransformAngle(currentSelectorAngle);
            updateFocusedItem(currentSelectorAngle);
        }

        private void updateFocusedItem(float currentSelectorAngle)
        {
            float desiredLightCircleZAngle;
            // Integer division splits the circle in two. Angles from 0 to just under 180 give 0
            // and focus the left option (for example 90), while 180 and above focus the right
            // option (for example 330).
            if ((int)(currentSelectorAngle / 180) == 0)
            {
                if (OnLeftOptionFocused != null)
                    OnLeftOptionFocused();
                desiredLightCircleZAngle = 180;
            }
            else
            {
                if (OnRightOptionFocused != null)
                    OnRightOptionFocused();
                desiredLightCircleZAngle = 0;
            }

            // Turns the light circle toward the focused half: 180 degrees for left and 0 for
            // right. This sets the world rotation, not the local one.
            lightCircleImg.transform.rotation = Quaternion.Euler(0, 0, desiredLightCircleZAngle);
        }
    }
}
