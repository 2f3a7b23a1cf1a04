/*
 * Writes the pause menu's labels from the pause-screen text resources of a given language, and
 * does so again on each language change. Unlike the other screen controllers, its text references
 * are public fields, and all of them must be set before localizeTexts runs.
 */
using TMPro;

namespace GALDEVIO.Localization
{
	public class PauseScreenLocalizationController : ScreenLocalizationControllerBase
	{
		public TMP_Text PauseText;
		public TMP_Text ResumeText;
		public TMP_Text CharacterScreenText;
		public TMP_Text CollectiblesText;
		public TMP_Text SettingsText;
		public TMP_Text RestartCheckpointText;
		public TMP_Text RestartLevelText;
		public TMP_Text ExitMenuText;
		public TMP_Text ExitToDesktopText;

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			// A fresh loader and resource object on each call; no state is kept between languages.
			PauseScreenTextResources pauseScreenResources = new LocalizationTextsLoader().GetPauseScreenTextResources(newLanguage);
			PauseText.text = pauseScreenResources.PauseText;
			ResumeText.text = pauseScreenResources.ResumeText;
			CharacterScreenText.text = pauseScreenResources.CharacterScreenText;
			CollectiblesText.text = pauseScreenResources.CollectiblesText;
			SettingsText.text = pauseScreenResources.SettingsText;
			RestartCheckpointText.text = pauseScreenResources.RestartCheckpointText;
			RestartLevelText.text = pauseScreenResources.RestartLevelText;
			ExitMenuText.text = pauseScreenResources.ExitMenuText;
			ExitToDesktopText.text = pauseScreenResources.ExitToDesktopText;
		}

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			localizeTexts(newLanguage);
		}
	}
}
