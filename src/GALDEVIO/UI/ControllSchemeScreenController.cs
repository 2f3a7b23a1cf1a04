/*
 * Shows the control scheme for either keyboard or controller. The screen's state is only its
 * canvas group, so each IScreenControllable call enables or disables that group, and DisableScreen
 * calls its callback at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class ControllSchemeScreenController : MonoBehaviour, IScreenControllable
    {
        [SerializeField]
        private GameObject keyboardSchemeGO;
        [SerializeField]
        private GameObject controllerSchemeGO;

        private CanvasGroup currentCanvasGroup;

        bool IScreenControllable.IsScreenDisabled
        {
            get
            {
                return !currentCanvasGroup.IsEnabled();
            }
        }

        private void Awake()
        {
            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }

        public void ModifyScreenForInput(bool isControllerInput)
        {
            // Exactly one of the two scheme objects stays active: true shows the controller scheme
            // and false shows the keyboard one.
            controllerSchemeGO.SetActive(isControllerInput);
            keyboardSchemeGO.SetActive(!isControllerInput);
        }

        void IScreenControllable.EnableScreen(EventContextBase extraOpeningContext)
        {
            currentCanvasGroup.Enable();
        }

        void IScreenControllable.DisableScreen(Action onScreenDisabled)
        {
            currentCanvasGroup.Disable();

            onScreenDisabled?.Invoke();
        }

        void IScreenControllable.ShutDownScreen()
        {
            currentCanvasGroup.Disable();
        }

        void IScreenControllable.TurnOnScreen()
        {
            currentCanvasGroup.Enable();
        }

        /// <summary>
        /// Left empty, so losing focus changes nothing on this screen.
        /// </summary>
        void IScreenControllable.DisableFocus()
        {
        }

    }
}
