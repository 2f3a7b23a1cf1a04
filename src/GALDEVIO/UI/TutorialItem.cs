/*
 * Controls one tutorial step panel, switching between keyboard and controller images and showing
 * or hiding itself through its CanvasGroup.
 */
using CanvasGroupExtension;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI
{
    /// <summary>
    /// Tutorial step item controller.
    /// </summary>
    public class TutorialItem : MonoBehaviour
    {
        private CanvasGroup itemCanvasGroup;

        [SerializeField]
        private Image keyboardTutorialImage = null;
        [SerializeField]
        private Image controllerTutorialImage = null;

        private void Awake()
        {
            // Needs a CanvasGroup on the same object for EnableTutorial and DisableTutorial to
            // work.
            itemCanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// After either setter exactly one of the two images is active, so the panel never shows
        /// both input styles.
        /// </summary>
        public void SetControllerTutorial()
        {
            keyboardTutorialImage.gameObject.SetActive(false);
            controllerTutorialImage.gameObject.SetActive(true);
        }

        public void SetKeyboardTutorial()
        {
            keyboardTutorialImage.gameObject.SetActive(true);
            controllerTutorialImage.gameObject.SetActive(false);
        }

        public void EnableTutorial()
        {
            itemCanvasGroup.Enable();
        }

        public void DisableTutorial()
        {
            itemCanvasGroup.Disable();
        }
    }
}
