using System;
using UnityEngine;

namespace GALDEVIO.UI.RadialMenu
{
    /// <summary>
    /// Represents the Radial Menu's enabling state.
    /// This will check the radial menu animator, which includes fading, and plays the "items enabling" animation
    /// once the radial reaches the 30% of its fade in.
    /// </summary>
    public class RadialEnablingState : IRadialProcessable
    {
        Action onStateFinished;
        Action<Action> onStartEnablingItems;

        Action<float> blurCallback;

        Animator menuUnderlayAnim;

        bool fromDisabling;
        bool isItemsEnablingFinished;
        float currentTimer;

        public RadialEnablingState(Animator menuUnderlayAnim, Action<float> blurCallback)
        {
            this.menuUnderlayAnim = menuUnderlayAnim;
            this.blurCallback = blurCallback;
        }
        
        /// <summary>
        /// Called everytime the state should be used.
        /// </summary>
        public void InitializeState(Action<Action> onStartEnablingItems, Action onStateFinished)
        {
            // This resets the items flag so a re-entry waits for the new item animation, not the
            // one from before.
            isItemsEnablingFinished = false;

            menuUnderlayAnim.Play("RadialMenuEnabling", 0, 0);
            blurCallback(0);

            this.onStateFinished = onStateFinished;
            this.onStartEnablingItems = onStartEnablingItems;
        }

        public void ProcessState(float deltaTime)
        {
            if (menuUnderlayAnim.GetCurrentAnimatorStateInfo(0).IsName("RadialMenuEnabling"))
            {
                // normalizedTime climbs past 1 after the clip ends, so it is clamped to keep the
                // blur and the 1.0 check within range.
                float normalizedTime = Mathf.Clamp01(menuUnderlayAnim.GetCurrentAnimatorStateInfo(0).normalizedTime);

                // Item animation starts once, after 30% of the underlay clip. Setting the delegate
                // to null stops it from starting again.
                if (onStartEnablingItems != null && normalizedTime > 0.3f)
                {
                    onStartEnablingItems(onItemsEnablingFinished);
                    onStartEnablingItems = null;
                }

                blurCallback(normalizedTime);

                // Check when both fadeIn and items fade in are finished
                if (Mathf.Approximately(normalizedTime, 1) && isItemsEnablingFinished == true)
                {
                    blurCallback(1);

                    if (onStateFinished != null)
                        onStateFinished();
                }
            }
        }

        void onItemsEnablingFinished()
        {
            isItemsEnablingFinished = true;
        }
    }
}
