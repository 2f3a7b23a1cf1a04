/*
 * Wraps the camera's BilateralGaussianBlur so the current token owner can read, set or clear its
 * amount.
 */
using Colorful;
using UnityEngine;

namespace GALDEVIO
{
    namespace UI
    {
        public class BlurringToken
        {
            private BlurTokenController blurTokenController;
            private BilateralGaussianBlur cameraBlur;

            public BlurringToken(BilateralGaussianBlur cameraBlur, BlurTokenController tokenController)
            {
                this.cameraBlur = cameraBlur;
                blurTokenController = tokenController;
            }

            public float GetCurrentBlurAmount
            {
                get
                {
                    return cameraBlur.Amount;
                }
            }

            /// <summary>
            /// Enables the effect and clamps the value into 0–1, so 1.7 becomes 1 and -0.2 becomes
            /// 0.
            /// </summary>
            public void SetCameraBlur(float value)
            {
                cameraBlur.enabled = true;
                cameraBlur.Amount = Mathf.Clamp01(value);
            }

            /// <summary>
            /// Zeroes the amount as well as disabling the effect, so a later read of
            /// GetCurrentBlurAmount gives 0.
            /// </summary>
            public void DisableCameraBlur()
            {
                cameraBlur.enabled = false;
                cameraBlur.Amount = 0f;
            }
        }
    }
}
