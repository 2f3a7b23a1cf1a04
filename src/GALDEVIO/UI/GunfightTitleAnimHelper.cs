/*
 * Exposes EnableHUD, which only forwards to the assigned HUD controller's HUDFadeIn.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class GunfightTitleAnimHelper : MonoBehaviour
    {
        [SerializeField]
        private HUDScreenController hudController;

        public void EnableHUD()
        {
            hudController.HUDFadeIn();
        }
    }
}
