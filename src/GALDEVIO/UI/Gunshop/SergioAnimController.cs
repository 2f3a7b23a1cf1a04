/*
 * Turns the child Spine skeleton graphic on while the gun shop screen is open and off otherwise.
 * It subscribes to the parent GunShopScreenController's open and close callbacks in Awake and
 * switches the graphic off in Start, so it stays hidden until the shop is first entered.
 */
using UnityEngine;
using Spine.Unity;

namespace GALDEVIO.UI.Gunshop
{
    public class SergioAnimController : MonoBehaviour
    {
        private SkeletonGraphic gunsAnim;

        private void Awake()
        {
            gunsAnim = gameObject.GetComponentInChildren<SkeletonGraphic>();

            var gunShopScreenController = gameObject.GetComponentInParent<GunShopScreenController>();
            gunShopScreenController.OnScreenEnabled += onScreenEnabled;
            gunShopScreenController.OnScreenDisabled += onScreenDisabled;
        }

        private void Start()
        {
            gunsAnim.enabled = false;
        }

        private void onScreenDisabled()
        {
            gunsAnim.enabled = false;
        }

        private void onScreenEnabled()
        {
            gunsAnim.enabled = true;
        }
    }
}
