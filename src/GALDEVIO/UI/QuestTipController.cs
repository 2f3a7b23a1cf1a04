/*
 * Caches this object's CanvasGroup in Awake and hides it in Start.
 */
using CanvasGroupExtension;
using UnityEngine;

namespace GALDEVIO.UI
{
    public class QuestTipController : MonoBehaviour
    {
        #region Fields
        private CanvasGroup canvasGroup;
        #endregion

        private void Awake()
        {
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        private void Start()
        {
            canvasGroup.Disable();
        }
    }
}
