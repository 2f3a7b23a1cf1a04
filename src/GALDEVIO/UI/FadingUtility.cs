/*
 * Coroutine helpers that fade a CanvasGroup's alpha in or out, either by a fixed step per frame or
 * over a set duration. Each public method starts the matching private coroutine on the given
 * MonoBehaviour and returns the Coroutine so the caller can stop it. When alpha reaches its end
 * value, the group is passed to the CanvasGroupExtension Enable or Disable helper and then the
 * optional callback runs. A stopped fade runs neither.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public static class FadingUtility
    {
        #region Fading In region
        public static Coroutine CanvasGroupFadingIn(MonoBehaviour behaviour, CanvasGroup canvasGroup, float fadingInStep, System.Action onFinished)
        {
            return behaviour.StartCoroutine(fadingIn(canvasGroup, fadingInStep, onFinished));
        }

        public static Coroutine CanvasGroupFadingInTimed(MonoBehaviour behaviour, CanvasGroup canvasGroup, float timeToFade, System.Action onFinished)
        {
            return behaviour.StartCoroutine(fadingInTimed(canvasGroup, timeToFade, onFinished));
        }

        /// <summary>
        /// Starts from the group's current alpha rather than 0, so a fade-in that interrupts a
        /// fade-out continues from where it was. With a step of 0.25 and alpha 0.5, it reaches 1
        /// after two frames.
        /// </summary>
        private static IEnumerator fadingIn(CanvasGroup canvasGroup, float fadingInStep, System.Action onFinished)
        {
            float currentAlpha = canvasGroup.alpha;

            while (true)
            {
                yield return new WaitForEndOfFrame();
                currentAlpha += fadingInStep;
                // Clamping makes the end test below see exactly 1 even when the step overshoots.
                currentAlpha = Mathf.Clamp01(currentAlpha);
                canvasGroup.alpha = currentAlpha;

                if (Mathf.Approximately(currentAlpha, 1.0f) == true)
                {
                    break;
                }
            }

            // The helper runs only after alpha has reached 1, never partway through the fade.
            canvasGroup.Enable();

            if (onFinished != null)
            {
                onFinished();
            }
        }

        private static IEnumerator fadingInTimed(CanvasGroup canvasGroup, float timeToFade, System.Action onFinished)
        {
            float elapsedTime = 0.0f;

            // A zero duration would divide by zero below. The tiny substitute makes the first
            // frame's ratio exceed 1, so the fade completes in one frame.
            if (Mathf.Approximately(timeToFade, 0.0f) == true)
            {
                timeToFade = 0.001f;
            }

            while (true)
            {
                yield return new WaitForEndOfFrame();
                // Ignores the group's current alpha; the first frame sets it to deltaTime /
                // timeToFade. With timeToFade 0.5 and 0.1 s frames, alpha goes 0.2, 0.4 and so on,
                // reaching 1 after five frames.
                elapsedTime += Time.deltaTime;

                canvasGroup.alpha = Mathf.Clamp01(elapsedTime / timeToFade);

                if (Mathf.Approximately(canvasGroup.alpha, 1.0f) == true)
                {
                    break;
                }
            }

            canvasGroup.Enable();

            if (onFinished != null)
            {
                onFinished();
            }
        }
        #endregion

        #region Fading Out region
        public static Coroutine CanvasGroupFadingOut(MonoBehaviour behaviour, CanvasGroup canvasGroup, float fadingOutStep, System.Action onFinished)
        {
            return behaviour.StartCoroutine(fadingOut(canvasGroup, fadingOutStep, onFinished));
        }

        public static Coroutine CanvasGroupFadingOutTimed(MonoBehaviour behaviour, CanvasGroup canvasGroup, float timeToFade, System.Action onFinished)
        {
            return behaviour.StartCoroutine(fadingOutTimed(canvasGroup, timeToFade, onFinished));
        }

        /// <summary>
        /// Mirror of fadingIn: each frame it subtracts the step from the current alpha, until the
        /// clamped value reaches 0.
        /// </summary>
        private static IEnumerator fadingOut(CanvasGroup canvasGroup, float fadingOutStep, System.Action onFinished)
        {
            float currentAlpha = canvasGroup.alpha;

            while (true)
            {
                yield return new WaitForEndOfFrame();
                currentAlpha -= fadingOutStep;
                currentAlpha = Mathf.Clamp01(currentAlpha);
                canvasGroup.alpha = currentAlpha;

                if (Mathf.Approximately(currentAlpha, 0.0f) == true)
                {
                    break;
                }
            }

            canvasGroup.Disable();

            if (onFinished != null)
            {
                onFinished();
            }
        }

        private static IEnumerator fadingOutTimed(CanvasGroup canvasGroup, float timeToFade, System.Action onFinished)
        {
            float elapsedTime = 0.0f;

            if (Mathf.Approximately(timeToFade, 0.0f) == true)
            {
                timeToFade = 0.001f;
            }

            while (true)
            {
                yield return new WaitForEndOfFrame();
                elapsedTime += Time.deltaTime;

                // Inverts the elapsed ratio, so halfway through the duration alpha is 0.5, and it
                // ends at 0.
                canvasGroup.alpha = 1.0f - Mathf.Clamp01(elapsedTime / timeToFade);

                if (Mathf.Approximately(canvasGroup.alpha, 0.0f) == true)
                {
                    break;
                }
            }

            canvasGroup.Disable();

            if (onFinished != null)
            {
                onFinished();
            }
        }
        #endregion
    }
}
