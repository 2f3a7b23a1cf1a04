/*
 * Drives the right-hand content panel of the start screen through the IScreenControllable
 * lifecycle. Enabling and turning on subscribe to delete-profile input and show the button tips,
 * while disabling, shutting down and losing focus unsubscribe and hide them. The animated
 * EnableScreen waits in a coroutine for the animator to reach EnabledState before it activates the
 * buttons and raises OnScreenEnabled; TurnOnScreen and ShutDownScreen play states directly and act
 * at once. A delete-profile input opens a confirmation screen, and confirming notifies
 * OnDeleteProfileEvent with the ID of the slot button that owns this panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GALDEVIO.UI.StartGame;
using CanvasGroupExtension;
using UnityEngine;
using UnityEngine.UI;

namespace GALDEVIO.UI.StartGame
{
    public class RightSideContentController : MyBehaviour, IScreenControllable
    {
        private const string CONFIRMATION_MESSAGE_TAG = "DeleteProfile";

        [SerializeField] private CanvasGroup buttonTipsCanvasGroup;

        private Animator anim;
        private ScreenButtonsManagerBase currentContentButtonsManager;
        /// <summary>
        /// Holds the wait started by EnableScreen. Every lifecycle method except DisableFocus stops
        /// it first, so an old wait cannot activate buttons after the screen has been switched off.
        /// </summary>
        private Coroutine waitOnScreenEnabledCoroutine;

        public Action OnScreenEnabled;
        public Action OnScreenDisabled;
        bool IScreenControllable.IsScreenDisabled
        {
            get
            {
                // Only the current state of layer 0 is checked, so the screen counts as disabled
                // once the animator has entered a state tagged Disabled, not while a transition
                // toward one is still running.
                return anim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled");
            }
        }

     public override void Awake()
        {
            base.Awake();
            anim = gameObject.GetComponent<Animator>();
            currentContentButtonsManager = gameObject.GetComponentInChildren<ScreenButtonsManagerBase>();
        }

        private void subscribeEvents()
        {
            // The guard keeps repeated EnableScreen or TurnOnScreen calls from registering the
            // handler twice.
            if (!IsSubscribedToEvent<InputDeleteProfileEvent>())
            {
                Subscribe<InputDeleteProfileEvent>(onDeleteProfileInput);
            }
        }

        private void unsubscribeEvents()
        {
            if (IsSubscribedToEvent<InputDeleteProfileEvent>())
            {
                Unsubscribe<InputDeleteProfileEvent>(onDeleteProfileInput);
            }
        }

        private void onDeleteProfileInput(EventContextBase context)
        {
            print("Deleting profile");
            // This screen is shut down while the confirmation is shown, and fireDeleteEvent is
            // handed over as the callback to run when the user confirms.
            Notify<OnMenuScreenEnableEvent>(new OnMenuScreenEnableEventContext(this, typeof(ConfirmationMessageController), ScreensManager.PreviousScreenAction.SCREEN_SHUTDOWN, new ConfirmationMessageController.ExtraScreenOpeningContext(this, fireDeleteEvent, CONFIRMATION_MESSAGE_TAG)));
        }

        private void fireDeleteEvent()
        {
            // The profile is identified by the ButtonID of the StartGameScreenButtonController
            // found on this object or a parent, so this panel has to sit under a slot button.
            Notify<OnDeleteProfileEvent>(new OnDeleteProfileEventContext(this, gameObject.GetComponentInParent<StartGameScreenButtonController>().ButtonID));
        }

        /// <summary>
        /// Polls once per frame until layer 0's current state has the given name and then invokes
        /// the callback; if that state is never reached, it keeps polling until it is stopped.
        /// </summary>
        private IEnumerator waitOnAnimatorState(string stateName, Action onStateReached)
        {
            while (!anim.GetCurrentAnimatorStateInfo(0).IsName(stateName))
            {
                yield return null;
            }

            if (onStateReached != null)
            {
                onStateReached();
            }
        }

        private void stopWaitingCoroutines()
        {
            if (waitOnScreenEnabledCoroutine != null)
            {
                StopCoroutine(waitOnScreenEnabledCoroutine);
            }
        }

        void IScreenControllable.DisableScreen(Action onScreenDisabled)
        {
            unsubscribeEvents();
            stopWaitingCoroutines();

            // The trigger is set only when the animator is not already in a Disabled-tagged state,
            // so no unused Disable trigger is left pending. The callbacks below then run at once,
            // without waiting for the animation to finish.
            if(!anim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled"))
            {
                anim.SetTrigger("Disable");
            }

            currentContentButtonsManager.DisableButtonsActivity();
            buttonTipsCanvasGroup.Disable();

            if (OnScreenDisabled != null)
            {
                OnScreenDisabled();
            }

            if (onScreenDisabled != null)
            {
                onScreenDisabled();
            }
        }

        void IScreenControllable.EnableScreen(EventContextBase extraOpeningContext)
        {
            subscribeEvents();
            stopWaitingCoroutines();

            anim.SetTrigger("Enable");
            buttonTipsCanvasGroup.Enable();

            // Buttons become active only after the animator is in EnabledState, so they take no
            // input during the enable animation.
            waitOnScreenEnabledCoroutine = StartCoroutine(waitOnAnimatorState("EnabledState", 
            () => 
            {
                currentContentButtonsManager.EnableButtonsActivity();
                if (OnScreenEnabled != null)
                {
                    OnScreenEnabled();
                }
            }));
        }

        void IScreenControllable.ShutDownScreen()
        {
            unsubscribeEvents();
            stopWaitingCoroutines();
            
            // OnScreenDisabled is raised here only when the screen was not already in a
            // Disabled-tagged state, whereas DisableScreen raises it on every call.
            if(!anim.GetCurrentAnimatorStateInfo(0).IsTag("Disabled"))
            {
                anim.Play("DisabledState", 0, 0);
                if (OnScreenDisabled != null)
                {
                    OnScreenDisabled();
                }
            }
            buttonTipsCanvasGroup.Disable();
            currentContentButtonsManager.DisableButtonsActivity();
        }

        void IScreenControllable.TurnOnScreen()
        {
            subscribeEvents();
            stopWaitingCoroutines();

            // Jumps straight to EnabledState at normalized time 0 and enables the buttons
            // immediately, with no coroutine wait.
            anim.Play("EnabledState", 0, 0);
            currentContentButtonsManager.EnableButtonsActivity();
            buttonTipsCanvasGroup.Enable();

            if (OnScreenEnabled != null)
            {
                OnScreenEnabled();
            }
        }

        /// <summary>
        /// Only stops input and hides the tips; the animator, the buttons and any running enable
        /// wait are left as they are.
        /// </summary>
        void IScreenControllable.DisableFocus()
        {
            unsubscribeEvents();
            buttonTipsCanvasGroup.Disable();
        }
    }
}
