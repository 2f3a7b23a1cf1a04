/*
 * Fills a progress bar while a scene swap runs, driven by events from the shared event system. A
 * level-loading event starts a coroutine that first waits for any pending fade-in to finish. It
 * maps unloading progress onto the first unloadingProgressFraction of the bar and loading progress
 * onto the rest, then, in built players, waits for unused assets to be released. It reports the
 * end of unloading and of loading back to the context, and OnLoadingStarted and OnLoadingFinished
 * let the loading screen swap its spinner and tips. The fade checker and the loader share
 * fadingInEventContext: the loader waits until the checker clears it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace GALDEVIO.UI
{

    public class LoadingScreenProgressbar : MyBehaviour
    {

        #region editor fields
#pragma warning disable 649
        [SerializeField, Range(0, 1)]
        private float unloadingProgressFraction;

        [SerializeField]
        private Transform fillerTran;
#pragma warning restore 649
        #endregion

        public Action OnLoadingStarted;
        public Action OnLoadingFinished;

        /// <summary>
        /// Non-null while a fade-in is still running. progressCalculator holds off measuring until
        /// it is cleared.
        /// </summary>
        private FadingEventContext fadingInEventContext;
        private Coroutine fadeInCheckerCoroutine;

        protected override void SubscribeForEvents()
        {
            Subscribe<LevelLoadingStartEvent>(onLevelLoadingStarted);
            Subscribe<FadeInRequestEvent>(onFadingInRequest);
        }

        #region Private Functions

        private void updateProgressBar(float percentage)
        {
            // Only x is scaled, so percentage is a 0–1 fraction, not 0–100.
            fillerTran.localScale = new Vector2(percentage, 1);
        }
        #endregion

        #region Event handling

        private void onFadingInRequest(EventContextBase context)
        {
            // A new fade request replaces any checker still watching an older one.
            if (fadeInCheckerCoroutine != null)
            {
                StopCoroutine(fadeInCheckerCoroutine);
            }

            fadingInEventContext = (FadingEventContext)context;
            fadeInCheckerCoroutine = StartCoroutine(fadingInChecker());
        }

        private void onLevelLoadingStarted(EventContextBase context)
        {
            StartCoroutine(progressCalculator((LoadingEventContext)context));
        }
        #endregion

        #region Coroutines
        private IEnumerator fadingInChecker()
        {
            // Checked once per frame. Clearing the field below releases the waiting loader.
            while (!fadingInEventContext.Faded){
                yield return new WaitForEndOfFrame();                
            }

            fadingInEventContext = null;
        }

        private IEnumerator progressCalculator(LoadingEventContext context)
        {
            if(OnLoadingStarted != null)
            {
                OnLoadingStarted();
            }

            updateProgressBar(0);

            while(fadingInEventContext != null)
            {
                yield return new WaitForEndOfFrame();
            }

            if(context.UnloadingOperations.Length > 0)
            {
                while (true)
                {
                    // Average over all unloading operations. For example, two operations at 0.5
                    // and 1.0 give 0.75, which with a fraction of 0.4 draws the bar at 0.3.
                    float currentUnloadingProgress = context.UnloadingOperations.Sum(op => op.progress) / context.UnloadingOperations.Length;
                    updateProgressBar(currentUnloadingProgress * unloadingProgressFraction);
                    yield return new WaitForEndOfFrame();

                    // The bar is drawn and a frame passes before the check, so the full unloading
                    // share is shown before moving on.
                    if (Mathf.Approximately(currentUnloadingProgress, 1))
                    { 
                        break;
                    }
                }
            }

            updateProgressBar(unloadingProgressFraction);
            // The context is told unloading is done before any loading progress is read.
            context.UnloadFinished(context);
            
            while (true)
            {
                float loadingProgress = context.LoadingOpperation.progress;
                // For example, a fraction of 0.4 and loading at 0.5 give 0.4 + 0.5 × 0.6 = 0.7.
                updateProgressBar(unloadingProgressFraction + loadingProgress * (1-unloadingProgressFraction));
                yield return new WaitForEndOfFrame();

                if (Mathf.Approximately(loadingProgress, 1))
                {
                    break;
                }
            }

            // Unused assets are released only in built players. In the editor this wait is
            // skipped. Completion is checked after each physics step.
            if (!Application.isEditor)
            {
                AsyncOperation unloadAssets = Resources.UnloadUnusedAssets();
                while(true)
                {
                    yield return new WaitForFixedUpdate();
                    if (unloadAssets.isDone)
                    {
                        break;
                    }
                }
            }

            // The screen callbacks run before the context is told loading finished.
            if(OnLoadingFinished != null)
            {
                OnLoadingFinished();
            }

            context.LoadingFinished(context);
        }

        #endregion


    }
}
