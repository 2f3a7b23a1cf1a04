/*
 * Sets the main menu's button labels and button-tip labels from the main-menu text resources of a
 * given language. The base class triggers this again on every language change. Each serialized
 * text reference is written without a null check, so all of them must be assigned in the
 * inspector.
 */
using TMPro;

namespace GALDEVIO.Localization
{
	public class MainMenuLocalizationController : ScreenLocalizationControllerBase
	{
		[UnityEngine.SerializeField] private TMP_Text startGameText = null;
		[UnityEngine.SerializeField] private TMP_Text settingsText = null;
		[UnityEngine.SerializeField] private TMP_Text cinematicsText = null;
		[UnityEngine.SerializeField] private TMP_Text creditsText = null;
		[UnityEngine.SerializeField] private TMP_Text quitText = null;
	
		[UnityEngine.Header("Button tips texts")]
		[UnityEngine.SerializeField] private TMP_Text selectText = null;
		[UnityEngine.SerializeField] private TMP_Text confirmText = null;

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			localizeTexts(newLanguage);
		}

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			// Loads the resources anew on every call; nothing is cached between language changes.
			MainMenuTextResources mainMenuResources = new LocalizationTextsLoader().GetMainMenuTextResources(newLanguage);
			startGameText.text = mainMenuResources.StartGameText;
			settingsText.text = mainMenuResources.SettingsText;
			cinematicsText.text = mainMenuResources.CinematicsText;
			creditsText.text = mainMenuResources.CreditsText;
			quitText.text = mainMenuResources.QuitText;

			selectText.text = mainMenuResources.SelectText;
			confirmText.text = mainMenuResources.ConfirmText;
		}
	}
}
