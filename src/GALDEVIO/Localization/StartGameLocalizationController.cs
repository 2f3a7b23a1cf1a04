/*
 * Writes the start-game screen's profile label, per-slot labels and button-tip labels from the
 * start-game text resources of a given language. The base class triggers this again on each
 * language change.
 */
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
	public class StartGameLocalizationController : ScreenLocalizationControllerBase
	{
		[SerializeField]
		private TMP_Text selectProfileText = null;
		[SerializeField]
		private TMP_Text[] legendaryGunTexts = null;
		[SerializeField]
		private TMP_Text[] startGameTexts = null;
		[SerializeField]
		private TMP_Text[] mementosTexts = null;

		[Header("Button tips texts")]
		[SerializeField]
		private TMP_Text confirmText = null;
		[SerializeField]
		private TMP_Text deleteText = null;
		[SerializeField]
		private TMP_Text backText = null;
		[SerializeField]
		private TMP_Text selectText = null;

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			localizeTexts(newLanguage);
		}

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			StartGameTextResources startGameResources = new LocalizationTextsLoader().GetStartGameTextResources(newLanguage);
			selectProfileText.text = startGameResources.SelectProfileText;
			// Each array repeats one label across its elements and is looped separately, so the
			// three arrays may differ in length.
			foreach (TMP_Text text in legendaryGunTexts)
			{
				text.text = startGameResources.LegendaryGunText;
			}

			foreach (TMP_Text text in startGameTexts)
			{
				text.text = startGameResources.StartGameText;
			}

			foreach (TMP_Text text in mementosTexts)
			{
				text.text = startGameResources.MementosText;
			}

			// The single button-tip references are written last, without null checks, so all must
			// be assigned.
			confirmText.text = startGameResources.ConfirmText;
			deleteText.text = startGameResources.DeleteText;
			backText.text = startGameResources.BackText;
			selectText.text = startGameResources.SelectText;
		}
	}
}
