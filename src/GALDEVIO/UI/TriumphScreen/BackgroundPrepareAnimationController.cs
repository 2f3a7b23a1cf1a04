/*
 * Animates the camera blur from 0 to 1 over a set time in a coroutine run on a parent behaviour,
 * then calls a completion callback. Each frame it asks the blur token controller for a token for
 * this instance and writes the blur only if one is granted. The blur value is shared between the
 * coroutine and the IBlurTokenUser refresh hook, so a refresh during the fade reapplies the
 * partial value rather than 0 or 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GALDEVIO.UI.TriumphScreen
{
    /// <summary>
    /// Smooth change of the background blur for the Triumph Screen.
    /// </summary>
    public class BackgroundPrepareAnimationController : IBlurTokenUser
    {
        private float timeToAnimateBackground;
        private MyBehaviour parentBehaviour;
        private BlurTokenController blurTokenController;
        /// <summary>
        /// Last computed blur, always kept in 0..1 by Clamp01; read by the refresh hook as well as
        /// the coroutine.
        /// </summary>
        private float currentBlurValue;        
        private Coroutine animationCoroutine;

        public BackgroundPrepareAnimationController(MyBehaviour parentBehaviour, BlurTokenController tokenController, float timeToAnimateBackground)
        {
            currentBlurValue = 0f;
            this.timeToAnimateBackground = timeToAnimateBackground;
            this.parentBehaviour = parentBehaviour;            
            this.blurTokenController = tokenController;
        }

        public void AnimateBackground(Action onFinished)
        {
            // The coroutine belongs to parentBehaviour, not to this plain object, so its lifetime
            // follows that behaviour.
            animationCoroutine = parentBehaviour.StartCoroutine(animatingBackground(onFinished));
        }

        private IEnumerator animatingBackground(Action onFinished)
        {
            // Fades the main HUD out over the same time as the blur comes in.
            parentBehaviour.Notify<ToggleUIComponentEvent>(new ToggleEventContext(parentBehaviour, false, ToggleEventContext.ToggleInfo.MainHUD, true, timeToAnimateBackground));
            float currentTime = 0f;
            // Guards the division below against a zero duration; with 0.001 s the first frame's
            // delta already clamps the blur to 1.
            if (Mathf.Approximately(timeToAnimateBackground, 0f))
            {
                timeToAnimateBackground = 0.001f;
            }
            while (true)
            {
                // The first blur step comes after one frame has ended, so blur never starts above
                // 0 before a frame is drawn.
                yield return new WaitForEndOfFrame();
                currentTime += Time.deltaTime;
                // Example: with 0.5 s and 0.25 s accumulated the blur is 0.5; once time passes 0.5
                // s it clamps to exactly 1.
                currentBlurValue = Mathf.Clamp01(currentTime / timeToAnimateBackground);
                // If no token is granted the value still advances, so the loop still ends and the
                // callback still fires even though no blur was written.
                var token = blurTokenController.RequestToken(this);
                if(token != null)
                {
                    token.SetCameraBlur(currentBlurValue);
                    Debug.Log("Something menu is setting blur to " + currentBlurValue.ToString("0.00"));
                }
                // Clamp01 makes the value reach 1 once time reaches the duration, which is what
                // ends the loop.
                if (Mathf.Approximately(currentBlurValue, 1f))
                {
                    break;
                }                
            }
            onFinished?.Invoke();
        }

        /// <summary>
        /// Reapplies the stored blur, partial or full, through a new token request; nothing is
        /// written if no token is granted.
        /// </summary>
        void IBlurTokenUser.OnUpdateUserBlurValue()
        {
            var token = blurTokenController.RequestToken(this);
            if (token != null)
            {
                token.SetCameraBlur(currentBlurValue);
                Debug.Log("Something is setting blur to " + currentBlurValue.ToString("0.00"));
            }
        }
    }
}
