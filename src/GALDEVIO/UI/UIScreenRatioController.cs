/*
 * Shows or hides the top and bottom black bars once, at start, based on the reference background's
 * height delta. A negative height delta means the background is shorter than its anchored area, so
 * each bar is sized to cover half of the shortfall.
 */
using UnityEngine;

namespace GALDEVIO.UI
{
    public class UIScreenRatioController : MonoBehaviour
    {
        [SerializeField] RectTransform referenceBackgroundRectTran;
        [SerializeField] RectTransform topBlackBorder;
        [SerializeField] RectTransform bottomBlackBorder;

        void Start()
        {
            setupScreenBorder();
        }

        void setupScreenBorder()
        {
            Vector2 BackgroundSize = referenceBackgroundRectTran.sizeDelta;
            if (BackgroundSize.y >= 0)
            {
                topBlackBorder.gameObject.SetActive(false);
                bottomBlackBorder.gameObject.SetActive(false);
            }
            else
            {
                topBlackBorder.gameObject.SetActive(true);
                bottomBlackBorder.gameObject.SetActive(true);

                // For example, a background height delta of -200 gives each bar a height delta of
                // 100. A width delta of 0 keeps each bar exactly as wide as its anchors.
                topBlackBorder.sizeDelta = new Vector2(0, -BackgroundSize.y / 2);
                bottomBlackBorder.sizeDelta = new Vector2(0, -BackgroundSize.y / 2);
            }
        }
    }
}
