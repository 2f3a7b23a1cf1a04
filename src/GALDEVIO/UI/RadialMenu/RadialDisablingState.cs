using System;
using CanvasGroupExtension;
using UnityEngine;

namespace GALDEVIO.UI.RadialMenu
{
    /// <summary>
    /// Represents the Radial menu disabling state.
    /// Instead of having an animator, a simple fade out with canvas group controls the visuals.
    /// </summary>
    public class RadialDisablingState : IRadialProcessable
    {
        Action onStateFinished;

        Action<float> blurCallback;

        float timeToDisableRadial;
        float currentTimer;

        CanvasGroup radialMenuCanvasGroup;

        public RadialDisablingState(CanvasGroup radialMenuCanvasGroup, Action<float> blurCallback)
        {
            this.radialMenuCanvasGroup = radialMenuCanvasGroup;
            this.blurCallback = blurCallback;
        }

        /// <summary>
        /// Called everytime the state should be used.
        /// </summary>
        public void InitializeState(float timeToDisableRadial, Action onFinished)
        {
            currentTimer = 0;
            this.timeToDisableRadial = timeToDisableRadial;
            onStateFinished = onFinished;
        }

        /// <summary>
        /// The fade is linear from 1 to 0 over timeToDisableRadial seconds, counted from
        /// InitializeState.
        /// </summary>
        public void ProcessState(float deltaTime)
        {
            currentTimer += deltaTime;

            // A timeToDisableRadial of zero makes the division infinite or NaN; Clamp01 turns that
            // into alpha 1 or 0.
            float alpha = 1f - Mathf.Clamp01(currentTimer / timeToDisableRadial);
            radialMenuCanvasGroup.alpha = alpha;
            blurCallback(alpha);

            // The finished callback runs on every frame that alpha stays at 0, so the callback has
            // to swap this state out.
            if (Mathf.Approximately(alpha, 0))
            {
                radialMenuCanvasGroup.Disable();
                blurCallback(0);

                if (onStateFinished != null)
                    onStateFinished();
            }
        }
    }
}
