/*
 * Shows a random loading tip in the current language and serves chapter title lookups.
 * LoadRandomTip chooses a tip, stores it and shows it. A later language change runs localizeTexts,
 * which re-applies the texts of that stored tip object instead of loading new resources. Both
 * public methods ask LanguageManager for the current language rather than using the value passed
 * in.
 */
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
    public class LoadingScreenLocalizationCTRL : ScreenLocalizationControllerBase
    {
        [SerializeField] private TMP_Text tipTitleText = null;
        [SerializeField] private TMP_Text tipDetailsText = null;
        /// <summary>
        /// Null until LoadRandomTip first runs; localizeTexts relies on this to skip work.
        /// </summary>
        private LoadingScreenTextResources.TipTexts currentTip;

        public LoadingScreenLocalizationCTRL()
        {
        }

        protected override void onLanguageChanged(AvailableLanguages newLanguage)
        {
            localizeTexts(newLanguage);
        }

        public void LoadRandomTip()
        {
            LoadingScreenTextResources loadingTextResource =  new LocalizationTextsLoader()
                .GetLoadingScreenTextResources(LanguageManager.instance.GetCurrentLanguage);

            // Random.Range with int bounds excludes the upper bound. For example, 5 tips give an
            // index from 0 to 4, each of them possible.
            currentTip = loadingTextResource.TipsTexts[Random.Range(0, loadingTextResource.TipsTexts.Length)];
            tipTitleText.text = currentTip.TipTitle;
            tipDetailsText.text = currentTip.TipText;
        }

        public ChapterTitleTextResources.ChapterTitleTexts GetChapterTexts(string chapterID)
        {
            ChapterTitleTextResources chapterTitleTextResources = new LocalizationTextsLoader()
                .GetChapterTitleTextResources(LanguageManager.instance.GetCurrentLanguage);

            return chapterTitleTextResources.GetChapterTexts(chapterID);
        }

        protected override void localizeTexts(AvailableLanguages newLanguage)
        {
            // Does nothing before a tip has been chosen, so an early language change leaves both
            // texts as they are.
            if(currentTip != null)
            {
                tipTitleText.text = currentTip.TipTitle;
                tipDetailsText.text = currentTip.TipText;
            }
        }
    }
}
