/*
 * Localizes the defeat screen's button captions and headings for a language and stores that
 * language's death quotes. One quote is picked at random each time the texts are localized or
 * SetRandomDeathQuote is called again.
 */
using GALDEVIO.UI;
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
    /// <summary>
    /// Localizes the screen according to detected language
    /// </summary>
    public class DefeatScreenLocalizationController : ScreenLocalizationControllerBase
    {
        [SerializeField]
        TMP_Text quitText;

        [SerializeField]
        TMP_Text restartText;

        [SerializeField]
        TMP_Text retryText;

        [SerializeField]
        TMP_Text defeatText;

        [SerializeField]
        TMP_Text jackKilledText;

        [SerializeField]
        TMP_Text quoteText;

        private string[] deathQuotes;

        protected override void onLanguageChanged(AvailableLanguages newLanguage)
        {
            localizeTexts(newLanguage);
        }

        protected override void localizeTexts(AvailableLanguages newLanguage)
        {
            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            DefeatScreenTextResources defeatScreenTextRes = localizationTextsLoader.GetDefeatScreenTextResources(newLanguage);

            quitText.text = defeatScreenTextRes.QuitText;
            restartText.text = defeatScreenTextRes.RestartText;
            retryText.text = defeatScreenTextRes.RetryText;
            defeatText.text = defeatScreenTextRes.DefeatText;
            jackKilledText.text = defeatScreenTextRes.JackKilledText;
            deathQuotes = defeatScreenTextRes.DeathQuotes;
            SetRandomDeathQuote();
        }

        public void SetRandomDeathQuote()
        {
            // Integer Random.Range excludes its upper bound, so with three quotes the index is 0,
            // 1 or 2. deathQuotes needs at least one entry, since Range(0, 0) returns 0 and
            // indexing an empty array throws. It is also null until localizeTexts has run.
            quoteText.text = deathQuotes[UnityEngine.Random.Range(0, deathQuotes.Length)];
        }
    }

}
