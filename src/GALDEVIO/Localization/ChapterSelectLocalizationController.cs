/*
 * Loads the chapter-select texts and arena names for a language and keeps them in two public
 * properties for other code to read. It sets no TMP_Text itself, and both properties stay null
 * until localizeTexts first runs.
 */
using UnityEngine;

namespace GALDEVIO.Localization
{
    public class ChapterSelectLocalizationController : ScreenLocalizationControllerBase
    {

        public ChapterSelectTextResources CurrentTextResources { get; private set; }

        public ArenaNameTextResources ArenaNamesTextResources { get; private set; }

        protected override void localizeTexts(AvailableLanguages newLanguage)
        {
            LocalizationTextsLoader textLoader = new LocalizationTextsLoader();
            CurrentTextResources = textLoader.GetChapterSelectTextResources(newLanguage);
            ArenaNamesTextResources = textLoader.GetAreneNameTextResources(newLanguage);
        }

        protected override void onLanguageChanged(AvailableLanguages newLanguage)
        {
            localizeTexts(newLanguage);
        }
    }

}
