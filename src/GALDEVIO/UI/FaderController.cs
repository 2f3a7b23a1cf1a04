/*
 * Fades a full-screen fader canvas group in response to fade requests. FadeOutRequestEvent raises
 * its alpha to 1 so the screen is covered, and FadeInRequestEvent lowers it to 0 so the scene
 * shows through. Each fade ends by setting Faded on the request's context, which is how the
 * requester learns the fade has finished. A new request stops any running fade and continues from
 * the current alpha.
 */
using UnityEngine;

using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class FaderController : MyBehaviour
    {
        [SerializeField]
        private float fadingTime;

        [SerializeField]
        private CanvasGroup faderImgCanvasGroup;

        public override void Start()
        {
            base.Start();
            CanvasGroupExtension.CanvasGroupExtension.Disable(faderImgCanvasGroup);
        }

        protected override void SubscribeForEvents()
        {
            Subscribe<FadeOutRequestEvent>(onFadeOutRequest, false);
            Subscribe<FadeInRequestEvent>(onFadeInRequest, false);
        }

        private void onFadeOutRequest(EventContextBase context)
        {
            // Requests with FadeGUI turned off are ignored by this fader.
            if ((context as FadingEventContext).FadeGUI)
            {
                // Stopping the old fade means its context never gets Faded set.
                StopAllCoroutines();
                StartCoroutine(fadingOut(context as FadingEventContext));
            }
        }

        private void onFadeInRequest(EventContextBase context)
        {
            if ((context as FadingEventContext).FadeGUI)
            {
                StopAllCoroutines();
                StartCoroutine(fadingIn(context as FadingEventContext));
            }
        }

        private System.Collections.IEnumerator fadingOut(FadingEventContext context)
        {
            // Alpha is progress squared, so progress resumes from the square root of the current
            // alpha.
            float currentTime = Mathf.Sqrt(faderImgCanvasGroup.alpha);

            // Raycast blocking and interaction are off while the fader rises; the group is enabled
            // only once alpha reaches 1.
            faderImgCanvasGroup.blocksRaycasts = false;
            faderImgCanvasGroup.interactable = false;

            while (true)
            {
                yield return new WaitForEndOfFrame();

                currentTime += Time.deltaTime;

                // Progress is clamped to [0, 1] and alpha follows its square; for example, with
                // fadingTime 2, one second in gives progress 0.5 and alpha 0.25.
                float param = Mathf.Clamp01(currentTime / fadingTime);

                faderImgCanvasGroup.alpha = param * param;

                if (Mathf.Approximately(param, 1))
                {
                    CanvasGroupExtension.CanvasGroupExtension.Enable(faderImgCanvasGroup);
                    // Set only after the screen is fully covered.
                    context.Faded = true;
                    break;
                }
            }
        }

        private System.Collections.IEnumerator fadingIn(FadingEventContext fadingContext)
        {
            float currentTime = Mathf.Sqrt(1 - faderImgCanvasGroup.alpha);

            while (true)
            {
                yield return new WaitForEndOfFrame();

                currentTime += Time.deltaTime;

                float param = Mathf.Clamp01(currentTime / fadingTime);

                // Mirrors the fade out: with fadingTime 2, one second in leaves alpha at 0.75.
                faderImgCanvasGroup.alpha = 1 - (param * param);

                if (Mathf.Approximately(param, 1))
                {
                    CanvasGroupExtension.CanvasGroupExtension.Disable(faderImgCanvasGroup);
                    fadingContext.Faded = true;
                    break;
                }
            }
        }
    } 
}
