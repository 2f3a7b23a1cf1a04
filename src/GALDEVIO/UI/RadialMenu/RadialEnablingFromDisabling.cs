/*
 * Fades the radial menu's canvas group back in from whatever alpha it has now. Each frame's alpha
 * is also reported to the blur callback.
 */
using System;
using UnityEngine;

namespace GALDEVIO.UI.RadialMenu
{
    /// <summary>
    /// Represents the Radial Menu's enabling from disabling state.
    /// </summary>
    public class RadialEnablingFromDisabling : IRadialProcessable
    {
        Action onFinished;

        Action<float> blurCallback;

        private CanvasGroup radialCanvasGroup;
        private float timeToFadeIn;

        public RadialEnablingFromDisabling(float timeToFadeIn, CanvasGroup radialCanvasGroup, Action<float> blurCallback)
        {
            this.radialCanvasGroup = radialCanvasGroup;
            this.timeToFadeIn = timeToFadeIn;
            this.blurCallback = blurCallback;
        }

        /// <summary>
        /// Called everytime the state should be used.
        /// </summary>
        public void InitializeState(Action onFinished)
        {
            this.onFinished = onFinished;
        }

        public void ProcessState(float deltaTime)
        {
            float alpha = radialCanvasGroup.alpha;
            // The step covers the whole 0 to 1 range over timeToFadeIn. From alpha 0.4 with
            // timeToFadeIn 0.5, reaching 1 takes 0.3 s.
            alpha += deltaTime / timeToFadeIn;
            alpha = Mathf.Clamp01(alpha);
            radialCanvasGroup.alpha = alpha;
            blurCallback(alpha);

            // The finish action fires on every frame where alpha is 1. RadialMenuToggler's action
            // replaces the current state, which stops the repeats.
            if (Mathf.Approximately(alpha, 1) && onFinished != null)
                onFinished();
        }
    }
}
