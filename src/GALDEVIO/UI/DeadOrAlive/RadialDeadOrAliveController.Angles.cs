using UnityEngine;

namespace GALDEVIO.UI.DeadOrAlive
{
    public partial class RadialDeadOrAliveController
    {
        /// <summary>
        /// The same pointer angles as the action wheel's.
        /// </summary>
        private void getAngles(Vector2 direction, out float angle, out Vector3 cross)
        {
            RadialMenuController.getAngles(direction, out angle, out cross);
        }
    }
}
