/*
 * Writes the triumph screen's result labels from the triumph-screen text resources of a given
 * language. It does so again whenever the base class reports a language change. All seven text
 * references are written without null checks and must be assigned in the inspector.
 */
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
	public class TriumphScreenLocalizationController : ScreenLocalizationControllerBase
	{
		[SerializeField] private TMP_Text triumphText = null;
		[SerializeField] private TMP_Text encounterTypeText = null;
		[SerializeField] private TMP_Text totalScoreText = null;
		[SerializeField] private TMP_Text bloodText = null;
		[SerializeField] private TMP_Text pistolDamageText = null;
		[SerializeField] private TMP_Text meleeDamageText = null;
		[SerializeField] private TMP_Text explosiveDamageText = null;

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			// A new loader and resource object on each call; nothing is kept between language
			// changes.
			TriumphScreenTextResources triumphTextResources = new LocalizationTextsLoader().GetTriumphScreenTextResources(newLanguage);
			triumphText.text = triumphTextResources.TriumphText;
			encounterTypeText.text = triumphTextResources.EncounterTypeText;
			totalScoreText.text = triumphTextResources.TotalScoreText;
			bloodText.text = triumphTextResources.BloodText;
			pistolDamageText.text = triumphTextResources.PistolDamageText;
			meleeDamageText.text = triumphTextResources.MeleeDamageText;
			explosiveDamageText.text = triumphTextResources.ExplosiveDamageText;
		}

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			localizeTexts(newLanguage);
		}
	}
}
