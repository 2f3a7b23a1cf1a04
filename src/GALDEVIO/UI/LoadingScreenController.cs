/*
 * Drives the loading screen shown while a scene loads. EnableScreen picks a background for the
 * target scene, loads a random tip and the chapter titles, then shows the spinner with its
 * animation running. The child progress bar raises start and finish callbacks, and on finish the
 * spinner is swapped for the button tips. Awake wires those callbacks, so it must run before the
 * progress bar raises them. Start keeps the whole screen hidden until EnableScreen is called.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CanvasGroupExtension;

namespace GALDEVIO.UI
{
    public class LoadingScreenController : MonoBehaviour
    {
        #region editor fields
#pragma warning disable 649
        /// <summary>
        /// Pairs of scene name and background. EnableScreen falls back to the first entry, so the
        /// array is expected to hold at least one pair.
        /// </summary>
        [SerializeField] private LoadingScreensMapping[] loadingScreensMapping;

        [Header("Screen elements")]
        [SerializeField]
        private TMP_Text chapterText;

        [SerializeField] private TMP_Text chapterNameText;

        [SerializeField] private CanvasGroup spinnerCanvasGroup;
        [SerializeField] private CanvasGroup buttonTipsCanvasGroup;

        [SerializeField] private Image backgroundImg;

        [SerializeField] private Animator spinnerAnim;
        
#pragma warning restore 649
        #endregion

        /// <summary>
        /// Canvas group on this object that shows or hides the whole screen. It is set in Awake.
        /// </summary>
        private CanvasGroup currentCanvasGroup;

        #region serialized classes
        [Serializable]
        private class LoadingScreensMapping
        {
            public string SceneName;
            public Sprite SceneLoadingSprite;
        }

        #endregion

        #region unity events
        private void Awake()
        {
            currentCanvasGroup = gameObject.GetComponent<CanvasGroup>();

            // Only the first progress bar found under this object is wired up.
            LoadingScreenProgressbar progressBar = gameObject.GetComponentInChildren<LoadingScreenProgressbar>();
            progressBar.OnLoadingStarted += onLoadingStarted;
            progressBar.OnLoadingFinished += onLoadingFinished;
        }

        private void Start()
        {
            spinnerAnim.enabled = false;
            // Hidden with the spinner animation off until EnableScreen runs.
            currentCanvasGroup.Disable();
        }
        #endregion

        #region event resolves
        private void onLoadingStarted()
        {
            spinnerCanvasGroup.Enable();
            buttonTipsCanvasGroup.Disable();
        }

        private void onLoadingFinished()
        {
            spinnerAnim.enabled = false;
            spinnerCanvasGroup.Disable();
            buttonTipsCanvasGroup.Enable();
        }

        #endregion

        #region public functions
        public void EnableScreen(string sceneToBeLoadedName)
        {
            // Scene names are compared exactly, and the first matching pair wins.
            LoadingScreensMapping sceneBackgroundObj = loadingScreensMapping.FirstOrDefault(m => m.SceneName.Equals(sceneToBeLoadedName));

            if (sceneBackgroundObj == null)
            {
                backgroundImg.sprite = loadingScreensMapping[0].SceneLoadingSprite;
            }
            else
            {
                backgroundImg.sprite = sceneBackgroundObj.SceneLoadingSprite;
            }

            Localization.LoadingScreenLocalizationCTRL localizationCTRL = gameObject.GetComponent<Localization.LoadingScreenLocalizationCTRL>();
            localizationCTRL.LoadRandomTip();

            // When the localization data has no entry for this scene, placeholder text is shown in
            // both title fields.
            Localization.ChapterTitleTextResources.ChapterTitleTexts titleData = localizationCTRL.GetChapterTexts(sceneToBeLoadedName);
            if (titleData != null)
            {
                chapterText.text = titleData.ChapterTitleText;
                chapterNameText.text = titleData.ChapterNameText;
            }
            else
            {
                chapterText.text = "Not included in json";
                chapterNameText.text = "Not included in json";
            }

            // Resets to the spinner state even if an earlier load left the tips showing.
            spinnerCanvasGroup.Enable();
            buttonTipsCanvasGroup.Disable();
            spinnerAnim.enabled = true;
            currentCanvasGroup.Enable();

        }

        public void DisableScreen()
        {
            currentCanvasGroup.Disable();
            spinnerAnim.enabled = false;

        }
        #endregion
    }
}
