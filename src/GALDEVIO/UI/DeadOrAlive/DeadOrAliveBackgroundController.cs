/*
 * Highlights the left or right half of the background to follow the focused option of a
 * RadialDeadOrAliveController found among the children. Each focus event sets the Enable bool to
 * true on one animator and to false on the other, so only one side is enabled at a time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.DeadOrAlive
{
    public class DeadOrAliveBackgroundController : MonoBehaviour
    {
        [SerializeField]
        private Animator leftAnim;
        [SerializeField]
        private Animator rightAnim;

        private void Awake()
        {
            // Must exist on this object or a child; otherwise the subscriptions below throw.
            var radialController = gameObject.GetComponentInChildren<RadialDeadOrAliveController>();

            radialController.OnLeftOptionFocused += onLeftFocused;
            radialController.OnRightOptionFocused += onRightOptionFocused;
        }

        private void onLeftFocused()
        {
            leftAnim.SetBool("Enable", true);
            rightAnim.SetBool("Enable", false);
        }

        private void onRightOptionFocused()
        {
            leftAnim.SetBool("Enable", false);
            rightAnim.SetBool("Enable", true);
        }
    }
}
