/*
 * Localizes the settings screen. On each language change it loads the settings text resources for
 * that language. It writes them into the option labels on both sides of the screen and into every
 * button-tip text. The button-tip arrays are walked one by one, so unlike screens that index
 * several arrays with one counter, their lengths may differ. The single text references are
 * written without null checks and must all be assigned.
 */
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
	public class SettingsLocalizationController : ScreenLocalizationControllerBase
	{
		[SerializeField] private TMP_Text settingsText = null;

		[Header("Left side")]
		[SerializeField] private TMP_Text resolutionText = null;
		[SerializeField] private TMP_Text brightnessText = null;
		[SerializeField] private TMP_Text fullscreenText = null;
		[SerializeField] private TMP_Text borderlessText = null;
		[SerializeField] private TMP_Text vSyncText = null;
		[SerializeField] private TMP_Text sfxVolumeText = null;
		[SerializeField] private TMP_Text musicVolumeText = null;
		[SerializeField] private TMP_Text voiceVolumeText = null;

		[Header("Right side")]
		[SerializeField] private TMP_Text languageText = null;
		[SerializeField] private TMP_Text subtitlesText = null;
		[SerializeField] private TMP_Text tutorialsText = null;
		[SerializeField] private TMP_Text vibrationText = null;
		[SerializeField] private TMP_Text invertYAxisText = null;
		[SerializeField] private TMP_Text remapControllerText = null;
		[SerializeField] private TMP_Text remapKeyboardText = null;

		[Header("Button tips")]
		[SerializeField] private TMP_Text[] selectTexts = null;
		[SerializeField] private TMP_Text[] changeTexts = null;
		[SerializeField] private TMP_Text[] adjustTexts = null;
		[SerializeField] private TMP_Text[] confirmTexts = null;
		[SerializeField] private TMP_Text[] backTexts = null;

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			localizeTexts(newLanguage);
		}

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			// Loaded fresh on each call and dropped afterwards; nothing is cached.
			SettingsTextResources resources = new LocalizationTextsLoader().GetSettingsTextResources(newLanguage);
			settingsText.text = resources.SettingsText;
			resolutionText.text = resources.ResolutionText;
			brightnessText.text = resources.BrightnessText;
			fullscreenText.text = resources.FullscreenText;
			borderlessText.text = resources.BorderlessText;
			vSyncText.text = resources.VSyncText;
			sfxVolumeText.text = resources.SfxVolumeText;
			musicVolumeText.text = resources.MusicVolumeText;
			voiceVolumeText.text = resources.VoiceVolumeText;
			languageText.text = resources.LanguageText;
			subtitlesText.text = resources.SubtitlesText;
			tutorialsText.text = resources.TutorialsText;
			vibrationText.text = resources.VibrationText;
			invertYAxisText.text = resources.InvertYAxisText;
			remapControllerText.text = resources.RemapControllerText;
			remapKeyboardText.text = resources.RemapKeyboardText;

			// Each loop writes one shared label into every element. An empty array just does
			// nothing, while a null array would throw on foreach.
			foreach(TMP_Text text in selectTexts)
			{
				text.text = resources.SelectText;
			}

			foreach(TMP_Text text in changeTexts)
			{
				text.text = resources.ChangeText;
			}

			foreach(TMP_Text text in adjustTexts)
			{
				text.text = resources.AdjustText;
			}

			foreach(TMP_Text text in confirmTexts)
			{
				text.text = resources.ConfirmText;
			}

			// Back tips are written last, after all option labels have already been updated.
			foreach(TMP_Text text in backTexts)
			{
				text.text = resources.BackText;
			}
		}
	}
}
