/*
 * Extension methods on Unity's CanvasGroup that show or hide a whole group in one call by setting
 * alpha, raycast blocking and interactivity together.
 */
using UnityEngine;

namespace CanvasGroupExtension
{
    public static class CanvasGroupExtension
    {
        public static bool IsEnabled(this CanvasGroup canvasGroup)
        {
            // Alpha is compared with Mathf.Approximately, so a value a tiny float error away from
            // 1 still counts as enabled.
            return Mathf.Approximately(canvasGroup.alpha, 1.0f) && canvasGroup.blocksRaycasts && canvasGroup.interactable;
        }

        public static void Enable(this CanvasGroup canvasGroup)
        {
            canvasGroup.alpha = 1.0f;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
        }

        public static void Disable(this CanvasGroup canvasGroup)
        {
            canvasGroup.alpha = 0.0f;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }
    }
}
