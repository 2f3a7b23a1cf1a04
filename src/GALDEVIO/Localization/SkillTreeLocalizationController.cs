/*
 * Localizes the skill tree's fixed labels per language, then raises OnLanguageChanged so
 * dependents can refresh their dynamic texts. GetDynamicTextsResources loads card and personality
 * texts for the path held by the sibling SkillTreeScreenController, in LanguageManager's current
 * language.
 */
using UnityEngine;
using TMPro;
using GALDEVIO.UI.PreLevel;

namespace GALDEVIO.Localization
{
	public class SkillTreeLocalizationController : ScreenLocalizationControllerBase
	{
		public System.Action OnLanguageChanged;

		[Header("Controll Buttons Texts")]
		[SerializeField] private TMP_Text[] selectTexts = null;
		[SerializeField] private TMP_Text[] addStarTexts = null;
		[SerializeField] private TMP_Text[] backTexts = null;

		[Header("Details Texts")]
		[SerializeField] private TMP_Text bloodCostText = null;
		[SerializeField] private TMP_Text lockedText = null;
		[SerializeField] private TMP_Text[] rankTexts = null;

		private SkillTreeScreenController screenController;

		public override void Awake()
		{
			base.Awake();
			screenController = gameObject.GetComponent<SkillTreeScreenController>();
		}

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			// Fixed labels are written before subscribers are told, so listeners already see the
			// static texts in the new language.
			localizeTexts(newLanguage);

			if (OnLanguageChanged != null)
			{
				OnLanguageChanged();
			}
		}

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			LocalizationTextsLoader textLoader = new LocalizationTextsLoader();
			SkillTreeTextResources skillTreeRes = textLoader.GetSkillTreeResources(newLanguage);

			//Ranks:
			foreach (TMP_Text text in rankTexts)
			{
				text.text = skillTreeRes.RankText;
			}

			//Controlls:
			for (int i = 0; i < selectTexts.Length; i++)
			{
				// The loop count comes from selectTexts, so addStarTexts and backTexts each need
				// at least that many entries.
				selectTexts[i].text = skillTreeRes.SelectText;
				addStarTexts[i].text = skillTreeRes.AddStarText;
				backTexts[i].text = skillTreeRes.BackText;
			}

			bloodCostText.text = skillTreeRes.BloodCostText;
			lockedText.text = skillTreeRes.LockedText;
		}

		/// <summary>
		/// Loads new resources on every call. It reads the path from the screen controller found in
		/// Awake, so it must not run before Awake.
		/// </summary>
		public void GetDynamicTextsResources(out CardsTextResources cardsRes, out PersonalityTextResources personalityRes)
		{
			LocalizationTextsLoader textLoader = new LocalizationTextsLoader();
			cardsRes = textLoader.GetCardsResources(screenController.SkillPath, LanguageManager.instance.GetCurrentLanguage);
			personalityRes = textLoader.GetPersonalityTextResources(screenController.SkillPath, LanguageManager.instance.GetCurrentLanguage);
		}
	}
}
