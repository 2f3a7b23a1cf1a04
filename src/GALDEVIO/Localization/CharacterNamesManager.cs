/*
 * Keeps the character-name texts for the current language and hands them out on request: the
 * cached resources are written into the context object of each OnCharacterNamesRequest event.
 */
using UnityEngine;

namespace GALDEVIO.Localization
{
    //Handles character name localization
    public class CharacterNamesManager : ScreenLocalizationControllerBase
    {
        private CharactersTextResources currentCharactersRes;

        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();

            Subscribe<OnCharacterNamesRequest>(onCharactersRequest);
        }

        private void onCharactersRequest(EventContextBase context)
        {
            // The context must be an OnCharacterNamesRequestObject, because any other type makes
            // the cast yield null and the next line throw. Before localizeTexts has run,
            // requesters receive null.
            OnCharacterNamesRequestObject request = context as OnCharacterNamesRequestObject;
            request.CharactersTextRes = currentCharactersRes;
        }

        protected override void localizeTexts(AvailableLanguages newLanguage)
        {
            LocalizationTextsLoader localizationTextsLoader = new LocalizationTextsLoader();
            currentCharactersRes = localizationTextsLoader.GetCharactersTextResources(newLanguage);

        }

        protected override void onLanguageChanged(AvailableLanguages newLanguage)
        {
            localizeTexts(newLanguage);
        }
    }

}
