/*
 * Switches which on-screen button hints are visible: one serialized group for adjusting a value,
 * and another for moving between settings.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class SettingsButtonTipsController : MonoBehaviour
    {
        [SerializeField] private GameObject[] buttonTipsForAdjustmentGOs;
        [SerializeField] private GameObject[] buttonTipsForNavigationGOs;

        /// <summary>
        /// Shows the adjustment hints and hides the navigation hints; EnableSelectButtons does the
        /// reverse.
        /// </summary>
        public void EnableAdjustButtons()
        {
            foreach (GameObject go in buttonTipsForAdjustmentGOs)
                go.SetActive(true);

            foreach (GameObject go in buttonTipsForNavigationGOs)
                go.SetActive(false);
        }

        public void EnableSelectButtons()
        {
            foreach (GameObject go in buttonTipsForAdjustmentGOs)
                go.SetActive(false);

            foreach (GameObject go in buttonTipsForNavigationGOs)
                go.SetActive(true);
        }
    }
}
