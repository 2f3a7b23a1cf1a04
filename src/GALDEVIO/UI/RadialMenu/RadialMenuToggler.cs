/*
 * Runs the radial menu's show and hide cycle as a state machine. Start builds reusable enabling,
 * enabling-from-disabling and disabling states, Update advances whichever state is current, and
 * the public methods swap that state. Every state reports blur through onChangeBlurValue, which
 * requests a token from the parent blur token controller and stores the value so it can be
 * reapplied when OnUpdateUserBlurValue is called. Entering the disabled state releases the token.
 */
using System;
using CanvasGroupExtension;
using UnityEngine;

namespace GALDEVIO.UI.RadialMenu
{
    /// <summary>
    /// Controls the Radial Menu enabling and disabling processes with a state machine. This mainly checks the menu's state and initialises
    /// sub-states when needed.
    /// </summary>
    public class RadialMenuToggler : MonoBehaviour, IBlurTokenUser
    {
        [SerializeField] CanvasGroup radialMenuCanvasGroup;
        [SerializeField] Animator menuUnderlayAnim;

        [SerializeField] Camera radialMenuCamera;

        [SerializeField] float timeToDisableRadial;

        IRadialProcessable currentRadialState;

        RadialEnablingState enablingState;
        RadialEnablingFromDisabling enablingFromDisablingState;
        RadialDisablingState disablingState;

        RadialMenuView radialView;

        BlurTokenController blurTokenController;
        float currentRequestedBlurValue;

        /// <summary>
        /// currentRadialState is null until a state is set, and then all four flags are false.
        /// </summary>
        public bool IsEnabling { get { return currentRadialState is RadialEnablingState || currentRadialState is RadialEnablingFromDisabling; } }
        public bool IsEnabled { get { return currentRadialState is RadialEnabledState; } }
        public bool IsDisabling { get { return currentRadialState is RadialDisablingState; } }
        public bool IsDisabled { get { return currentRadialState is RadialDisabledState; } }

        void Awake()
        {
            radialView = gameObject.GetComponent<RadialMenuView>();
            blurTokenController = gameObject.GetComponentInParent<BlurTokenController>();
        }

        void Start()
        {
            enablingState = new RadialEnablingState(menuUnderlayAnim, onChangeBlurValue);
            // The fade-in reuses timeToDisableRadial as its duration, so a fade-in from 0 takes as
            // long as a full fade-out.
            enablingFromDisablingState = new RadialEnablingFromDisabling(timeToDisableRadial, radialMenuCanvasGroup, onChangeBlurValue);
            disablingState = new RadialDisablingState(radialMenuCanvasGroup, onChangeBlurValue);
        }

        void IBlurTokenUser.OnUpdateUserBlurValue()
        {
            onChangeBlurValue(currentRequestedBlurValue);
        }

        void onChangeBlurValue(float value)
        {
            // The value is stored even when no token is granted, so a later OnUpdateUserBlurValue
            // can apply it.
            BlurringToken token = blurTokenController.RequestToken(this);

            currentRequestedBlurValue = value;

            if (token != null)
            {
                token.SetCameraBlur(value);        
                Debug.Log("Radial menu is setting blur to " + value.ToString("0.00"));
            }
        }

        void Update()
        {
            // Process current radial state which alters the UI
            if (currentRadialState != null)
                currentRadialState.ProcessState(Time.deltaTime);
        }

        /// <summary>
        /// Fully disables the radial menu.
        /// </summary>
        public void DisableRadialMenu()
        {
            radialMenuCanvasGroup.Disable();
            radialMenuCamera.gameObject.SetActive(false);

            // RadialDisabledState runs this action in its constructor, so the token is released at
            // once.
            currentRadialState = new RadialDisabledState(() => { blurTokenController.ReleaseToken(this);
                                                                Debug.Log("Releasing blur, Radial menu."); });
        }

        /// <summary>
        /// Starts the enabling radial menu process.
        /// </summary>
        public void StartEnablingRadialMenu(Action onEnabled)
        {
            // This full path runs only from the disabled state. It turns the camera and canvas
            // group back on and replays the underlay animation, which reveals the items partway
            // through.
            if (IsDisabled == true)
            {
                radialMenuCamera.gameObject.SetActive(true);
                radialMenuCanvasGroup.Enable();

                enablingState.InitializeState(radialView.PlayEnablingRadialItems, () => { onEnabled();
                                                                                          currentRadialState = new RadialEnabledState(); } );
                currentRadialState = enablingState;
            }
            else
            {
                // This branch covers the disabling, enabled and null states. It fades in from the
                // current alpha without replaying the items.
                enablingFromDisablingState.InitializeState(() => { onEnabled();
                                                                   currentRadialState = new RadialEnabledState(); });
                currentRadialState = enablingFromDisablingState;
            }
        }

        /// <summary>
        /// Starts the radial menu disabling process.
        /// </summary>
        public void StartDisablingRadialMenu(Action onFinished)
        {
            // The disabling state computes alpha from its own timer starting at 1. If a fade-in is
            // interrupted at alpha 0.5, the menu jumps to full alpha before fading out.
            disablingState.InitializeState(timeToDisableRadial, () => 
            { 
                onFinished(); 
                // The underlay animator is moved to its disabled state only after the fade has
                // finished.
                menuUnderlayAnim.Play("RadialMenuDisabled", 0);
                currentRadialState = new RadialDisabledState(() => { blurTokenController.ReleaseToken(this); Debug.Log("Releasing blur, Radial menu."); }); });

            currentRadialState = disablingState;
        }
    }
}
