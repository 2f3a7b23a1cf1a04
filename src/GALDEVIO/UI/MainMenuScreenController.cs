/*
 * Controls the main menu screen for the screen manager through IScreenControllable. It shows and
 * hides the canvas, moves the panel animator between enabled and disabled states, and turns button
 * input and tips on or off. Hovering a button plays a focus animation for that button's index.
 * DisableScreen starts a coroutine that waits for the animator to reach the disabled panel state
 * before invoking the caller's callback. EnableScreen, DisableScreen, ShutDownScreen and
 * TurnOnScreen each stop that coroutine first, so a stale callback is not run. Clicks notify the
 * menu hub which screen to open next.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class MainMenuScreenController : MyBehaviour, IScreenControllable
    {
        #region editor properties
#pragma warning disable 649
        [SerializeField] private CanvasGroup buttonTipsCanvasGroup;

        /// <summary>
        /// Only one of these two tip sets is active at a time. ModifyScreenForInput picks between
        /// them by input type.
        /// </summary>
        [SerializeField] private GameObject controllerButtonTipsGO;
        [SerializeField] private GameObject keyboardButtonTipsGO;

        [SerializeField] private Animator panelContentAnim;
#pragma warning restore 649

        #endregion

        #region private fields
        private CanvasGroup currentCanvasGroup;
        private ScreenButtonsManagerBase buttonsManager;
        /// <summary>
        /// Wait started by DisableScreen, kept so that later screen calls can cancel it.
        /// </summary>
        private Coroutine waitForDisabledCoroutine;
        #endregion

        #region MonoBehaviour callbacks

        public override void Awake()
        {
            base.Awake();

            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            buttonsManager = gameObject.GetComponentInChildren<ScreenButtonsManagerBase>();
        }
        
        public override void Start()
        {
            base.Start();

            // The handlers are added in Start, after every Awake has run, so buttonsManager is
            // already set.
            buttonsManager.OnButtonHovered += (buttonID) => playPanelAnim(buttonID);
            buttonsManager.OnNoButtonHovered += () => playPanelAnim(-1);
        }

        #endregion

        #region utility functions
        private void playPanelAnim(int buttonID)
        {
            // -1 plays the unfocus trigger. Ids above 4, or any other unlisted value, play
            // nothing.
            switch (buttonID)
            {
                case -1:
                    panelContentAnim.SetTrigger("DisableFocus");
                    break;
                case 0:
                    panelContentAnim.SetTrigger("FirstFocus");
                    break;
                case 1:
                    panelContentAnim.SetTrigger("SecondFocus");
                    break;
                case 2:
                    panelContentAnim.SetTrigger("ThirdFocus");
                    break;
                case 3:
                    panelContentAnim.SetTrigger("FourthFocus");
                    break;
                case 4:
                    panelContentAnim.SetTrigger("FifthFocus");
                    break;
                default:
                    break;
            }
        }

        private IEnumerator waitForDisabled(Action onScreenDisabled)
        {
            // Polls once per frame on base layer 0 only.
            while (!panelContentAnim.GetCurrentAnimatorStateInfo(0).IsName("DisabledPanel"))
            {
                yield return null;
            }

            if(onScreenDisabled != null)
            {
                onScreenDisabled();
            }
        }
        #endregion

        #region UI click responesers from editor
        public void OnStartGameClicked()
        {
            // Requests the start game screen with the SCREEN_DISABLE action applied to this
            // screen.
            Notify<OnMenuScreenEnableEvent>(new OnMenuScreenEnableEventContext(this, typeof(StartGameScreenController), ScreensManager.PreviousScreenAction.SCREEN_DISABLE, null, -1));
        }

        public void OnSettingsClicked()
        {
            Notify<OnMenuScreenEnableEvent>(new OnMenuScreenEnableEventContext(this, typeof(SettingsScreenController), ScreensManager.PreviousScreenAction.SCREEN_DISABLE, null, -1));
        }

        public void ModifyScreenForInput(bool isControllerInput)
        {
            controllerButtonTipsGO.SetActive(isControllerInput);
            keyboardButtonTipsGO.SetActive(!isControllerInput);
        }
        #endregion

        #region screen controll
        /// <summary>
        /// True only once base layer 0 is in the state named DisabledPanel, the same test the wait
        /// coroutine uses.
        /// </summary>
        bool IScreenControllable.IsScreenDisabled
        {
            get { return panelContentAnim.GetCurrentAnimatorStateInfo(0).IsName("DisabledPanel"); }
        }

        void IScreenControllable.EnableScreen(EventContextBase extraOpeningContext)
        {
            if(waitForDisabledCoroutine != null)
            {
                StopCoroutine(waitForDisabledCoroutine);
            }

            currentCanvasGroup.Enable();

            // The trigger fires only when the panel rests in a Disabled-tagged state, or is still
            // in an Enabled-tagged state while transitioning away. A panel already resting enabled
            // gets no trigger, so no unused trigger is left set.
            if ((panelContentAnim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled") && !panelContentAnim.IsInTransition(0)) ||
               (panelContentAnim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled") && panelContentAnim.IsInTransition(0)))
            {
                panelContentAnim.SetTrigger("EnableScreen");
            }

            buttonsManager.EnableButtonsActivity();

            buttonTipsCanvasGroup.Enable();
        }

        void IScreenControllable.DisableScreen(Action onScreenDisabled)
        {
            if (waitForDisabledCoroutine != null)
            {
                StopCoroutine(waitForDisabledCoroutine);
            }

            // Mirror of the enable test: fires when resting enabled, or when still in a
            // Disabled-tagged state while transitioning away.
            if ((panelContentAnim.GetCurrentAnimatorStateInfo(0).IsTag("Enabled") && !panelContentAnim.IsInTransition(0)) ||
               (panelContentAnim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled") && panelContentAnim.IsInTransition(0)))
            {
                panelContentAnim.SetTrigger("DisableScreen");
            }

            buttonsManager.DisableButtonsActivity();

            buttonTipsCanvasGroup.Disable();

            // The callback runs only after the animator reports the disabled state. If another
            // screen call stops the coroutine first, it never runs.
            waitForDisabledCoroutine = StartCoroutine(waitForDisabled(onScreenDisabled));
            
        }

        /// <summary>
        /// Hides immediately, with no animation trigger and no callback.
        /// </summary>
        void IScreenControllable.ShutDownScreen()
        {
            if (waitForDisabledCoroutine != null)
            {
                StopCoroutine(waitForDisabledCoroutine);
            }

            currentCanvasGroup.Disable();

            buttonsManager.DisableButtonsActivity();

            buttonTipsCanvasGroup.Disable();
        }

        void IScreenControllable.TurnOnScreen()
        {
            if (waitForDisabledCoroutine != null)
            {
                StopCoroutine(waitForDisabledCoroutine);
            }

            // Jumps straight into the enabled state at normalized time 0, skipping the enable
            // transition.
            panelContentAnim.Play("EnabledMainMenuPanelState", 0, 0);

            currentCanvasGroup.Enable();

            buttonsManager.EnableButtonsActivity();

            buttonTipsCanvasGroup.Enable();
        }

        /// <summary>
        /// Only the tips are hidden. The canvas and buttons stay as they are.
        /// </summary>
        void IScreenControllable.DisableFocus()
        {
            buttonTipsCanvasGroup.Disable();
        }
        #endregion
    }
}
