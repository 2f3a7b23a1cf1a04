/*
 * Shows a blood cost as a row of images, with one visible image for each point of cost.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.RadialMenu
{
    public class BloodTabController : MonoBehaviour
    {
        #region Fields
        private Image[] bloodImgs;
        #endregion

        #region Monobehaviour logic
        private void Awake()
        {
            // By default GetComponentsInChildren skips inactive objects and includes an Image on
            // this object itself, so the list is fixed at Awake.
            bloodImgs = gameObject.GetComponentsInChildren<Image>();
        }
        #endregion

        public void SetBloodCost(int bloodCost)
        {
            for (int i = 0; i < bloodImgs.Length; i++)
            {
                // For a cost of 2, images 0 and 1 are shown and the rest hidden; a cost above the
                // image count shows them all.
                bloodImgs[i].gameObject.SetActive(i < bloodCost);
            }
        }
    }
}
