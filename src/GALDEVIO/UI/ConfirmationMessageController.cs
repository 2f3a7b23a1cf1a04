/*
 * Shows a yes/no confirmation over a blurred camera image. EnableScreen takes an
 * ExtraScreenOpeningContext that holds the action to run on confirm and a message tag, and
 * forwards the tag to OnScreenEnabled listeners. Both buttons then raise OnPreviousMenuEvent to
 * leave the screen. Visibility depends only on the canvas group, so disabling finishes at once and
 * calls its callback immediately.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CanvasGroupExtension;


namespace GALDEVIO.UI
{
    public class ConfirmationMessageController : MyBehaviour, IScreenControllable
    {
        /// <summary>
        /// Receives the message tag after the screen is fully enabled.
        /// </summary>
        public Action<string> OnScreenEnabled;

        [SerializeField]
        private CanvasGroup buttonTipsCanvasGroup;

        [SerializeField]
        private Colorful.GaussianBlur videoCamBlur;

        /// <summary>
        /// When false, the blur component is never touched.
        /// </summary>
        [SerializeField]
        private bool isBlurringEnabled = true;

        private CanvasGroup currentCanvasGroup;

        /// <summary>
        /// Set by EnableScreen and cleared by DisableScreen and ShutDownScreen.
        /// </summary>
        private Action onConfirmedAction;

        private ScreenButtonsManagerBase buttonsManager;

        bool IScreenControllable.IsScreenDisabled
        {
            get
            {
                return !currentCanvasGroup.IsEnabled();
            }
        }

        public class ExtraScreenOpeningContext : EventContextBase
        {
            public readonly Action OnConfirmedAction;
            public readonly string MessageTag;

            public ExtraScreenOpeningContext(MyBehaviour eventSource, Action onConfirmedAction, string messageTag) : base(eventSource)
            {
                this.OnConfirmedAction = onConfirmedAction;
                this.MessageTag = messageTag;
            }
        }

        public override void Awake()
        {
            base.Awake();

            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            buttonsManager = gameObject.GetComponentInChildren<ScreenButtonsManagerBase>();
        }

        void IScreenControllable.EnableScreen(EventContextBase extraOpeningContext)
        {
            // Expects an ExtraScreenOpeningContext; any other type leaves context null and the
            // next line throws.
            var context = extraOpeningContext as ExtraScreenOpeningContext;

            onConfirmedAction = context.OnConfirmedAction;

            currentCanvasGroup.Enable();

            if (isBlurringEnabled)
            {
                videoCamBlur.enabled = true;
                // Blur is both enabled and set to its full amount; disabling the screen reverses
                // both.
                videoCamBlur.Amount = 1f;
            }

            buttonTipsCanvasGroup.Enable();

            buttonsManager.EnableButtonsActivity();

            OnScreenEnabled?.Invoke(context.MessageTag);
        }

        void IScreenControllable.DisableScreen(Action onScreenDisabled)
        {
            onConfirmedAction = null;

            currentCanvasGroup.Disable();

            if (isBlurringEnabled)
            {
                videoCamBlur.enabled = false;
                videoCamBlur.Amount = 0f;
            }

            buttonTipsCanvasGroup.Disable();

            buttonsManager.DisableButtonsActivity();

            // There is no animation to wait for, so the callback runs before this method returns.
            onScreenDisabled?.Invoke();
        }

        void IScreenControllable.ShutDownScreen()
        {
            onConfirmedAction = null;
            currentCanvasGroup.Disable();

            if (isBlurringEnabled)
            {
                videoCamBlur.enabled = false;
                videoCamBlur.Amount = 0f;
            }

            buttonTipsCanvasGroup.Disable();

            buttonsManager.DisableButtonsActivity();
        }

        void IScreenControllable.TurnOnScreen()
        {
            // Leaves onConfirmedAction as it is; after ShutDownScreen it is null, so Yes only logs
            // a warning.
            currentCanvasGroup.Enable();

            if (isBlurringEnabled)
            {
                videoCamBlur.enabled = true;
                videoCamBlur.Amount = 1f;
            }

            buttonTipsCanvasGroup.Enable();

            buttonsManager.EnableButtonsActivity();
        }

        void IScreenControllable.DisableFocus()
        {
            // Keeps the canvas and blur visible and only stops the tips and button input.
            buttonTipsCanvasGroup.Disable();

            buttonsManager.DisableButtonsActivity();
        }

        public void OnYesButtonClick()
        {
            // The confirm action runs before the screen asks to return to the previous menu. With
            // no action set, a warning is logged and the return still happens.
            if(onConfirmedAction != null)
            {
                onConfirmedAction();
            }
            else
            {
                Debug.LogWarning("No confirm event!");
            }

            Notify<OnPreviousMenuEvent>(new EventContextBase(this));
        }

        public void OnNoButtonClick()
        {
            Notify<OnPreviousMenuEvent>(new EventContextBase(this));
        }
    }
}
