/*
 * Fills the character screen's fixed labels from the text resources of a given language and
 * remembers that language for later lookups. The base class sends each language-change event to
 * onLanguageChanged, which just re-runs localizeTexts. GetPersonalityTextResources and
 * GetGunsTextResources load fresh resources on each call using the remembered language. So they
 * reflect whatever language localizeTexts last received.
 */
using System.Timers;
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
	public class CharacterScreenLocalizationController : ScreenLocalizationControllerBase
	{
		[SerializeField] private TMP_Text jacksPathText = null;
		[SerializeField] private TMP_Text jacksRevolverText = null;
		[SerializeField] private TMP_Text chamberSizeText = null;
		[SerializeField] private TMP_Text powerText = null;
		[SerializeField] private TMP_Text accurancyText = null;
		[SerializeField] private TMP_Text weightText = null;
		[SerializeField] private TMP_Text skillLevelText = null;
		[SerializeField] private TMP_Text[] selectTexts = null;
		[SerializeField] private TMP_Text[] inspectTexts = null;
		[SerializeField] private TMP_Text[] confirmTexts = null;
		[SerializeField] private TMP_Text[] quitTexts = null;
		[SerializeField] private TMP_Text[] backTexts = null;

		/// <summary>
		/// Holds the enum's default value until localizeTexts first runs, so lookups made before
		/// then use that default language.
		/// </summary>
		private AvailableLanguages currentLanguage;

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			currentLanguage = newLanguage;
			CharacterScreenTextResources characterScreenResources = new LocalizationTextsLoader().GetCharacterScreenTextResources(newLanguage);

			jacksPathText.text = characterScreenResources.JacksPathText;
			jacksRevolverText.text = characterScreenResources.JacksRevolverText;
			chamberSizeText.text = characterScreenResources.ChamberSizeText;
			powerText.text = characterScreenResources.PowerText;
			accurancyText.text = characterScreenResources.AccurancyText;
			weightText.text = characterScreenResources.WeightText;
			skillLevelText.text = characterScreenResources.SkillLevelText;

			// The loop count comes from selectTexts alone, yet all five button-tip arrays are
			// indexed with it. Each of the other four needs at least that many entries, or this
			// throws IndexOutOfRangeException.
			for (int i = 0; i < selectTexts.Length; i++)
			{
				selectTexts[i].text = characterScreenResources.SelectText;
				inspectTexts[i].text = characterScreenResources.InspectText;
				confirmTexts[i].text = characterScreenResources.ConfirmText;
				quitTexts[i].text = characterScreenResources.QuitText;
				backTexts[i].text = characterScreenResources.BackText;
			}
		}

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			localizeTexts(newLanguage);
		}

		/// <summary>
		/// Builds a new loader on every call instead of caching, so each call reloads the resources
		/// for currentLanguage.
		/// </summary>
		public PersonalityTextResources GetPersonalityTextResources(SkillControl.SkillPath path)
		{
			return new LocalizationTextsLoader().GetPersonalityTextResources(path, currentLanguage);
		}

		public GunsTextResources GetGunsTextResources()
		{
			return new LocalizationTextsLoader().GetGunsTextResources(currentLanguage);
		}
	}
}
