/*
 * Fills the skill tree's path texts and selected-card texts, which follow the chosen path and card
 * as well as the language. It takes resources from the sibling SkillTreeLocalizationController. It
 * refreshes when the screen is enabled and, while the screen is enabled, after each language
 * change. Selecting a card updates only the card texts. currentCardsTextRes is set only by
 * updateTexts, so a card selection must come after at least one enable or language refresh.
 */
using UnityEngine;
using TMPro;
using GALDEVIO.UI.PreLevel.SkillTree;
using GALDEVIO.UI.PreLevel;

namespace GALDEVIO.Localization {
	public class SkillTreeDynamicTextsLocalization : MonoBehaviour {
		[SerializeField]
		private TMP_Text screenTitleText;
		[SerializeField]
		private TMP_Text pathSubtitleText;
		[SerializeField]
		private TMP_Text pathDescriptionText;

		[Header("Details tab texts")]
		[SerializeField]
		private TMP_Text cardTitleText;
		[SerializeField]
		private TMP_Text cardDetailsText;
		[SerializeField]
		private TMP_Text cardTypeText;
		[SerializeField]
		private TMP_Text rank0Text;
		[SerializeField]
		private TMP_Text rank1Text;

		private SkillTreeLocalizationController localizationController;
		private SkillTreeScreenController screenController;
		private CardsTextResources currentCardsTextRes;
		/// <summary>
		/// Remembers the last shown skill so a refresh can redraw its card texts; set to null when
		/// the screen is disabled.
		/// </summary>
		private SkillBase currentSkill;

		private void Awake ()
		{
			localizationController = gameObject.GetComponent<SkillTreeLocalizationController>();
			screenController = gameObject.GetComponent<SkillTreeScreenController>();
		}

		private void Start ()
		{
			// Expects SkillCardsManager, SkillTreeLocalizationController and
			// SkillTreeScreenController on this GameObject; the last two are looked up in Awake.
			gameObject.GetComponent<SkillCardsManager>().OnSkillSelected += onSkillSelected;
			localizationController.OnLanguageChanged += onLanguageChanged;
			screenController.OnScreenEnabled += onScreenEnabled;
			screenController.OnScreenDisabled += onScreenDisabled;
		}

		private void onLanguageChanged()
		{
			// Language changes while the screen is hidden are skipped; onScreenEnabled picks up
			// the current language later.
			if(screenController.IsScreenEnabled)
			{
				updateTexts();
			}
		}

		private void onScreenEnabled()
		{
			updateTexts();
		}

		private void onScreenDisabled()
		{
			currentSkill = null;
		}

		private void onSkillSelected(SkillCardUIController selectedCard)
		{
			setupCardSpecificTexts(selectedCard.CardSkill);
		}

		private void updateTexts()
		{
			localizationController.GetDynamicTextsResources(out currentCardsTextRes, out PersonalityTextResources personalityTextRes);
			setupPathSpecificTexts(personalityTextRes);

			// Card texts are redrawn only for a skill selected since the screen was last enabled.
			if(currentSkill != null)
			{
				setupCardSpecificTexts(currentSkill);
			}
		}

		private void setupPathSpecificTexts(PersonalityTextResources personalityTextRes)
		{
			screenTitleText.text = personalityTextRes.ClassNameText;
			pathSubtitleText.text = personalityTextRes.ClassSubheadingText;
			pathDescriptionText.text = personalityTextRes.ClassDescriptionText;
		}

		private void setupCardSpecificTexts(SkillBase selectedSkill)
		{
			currentSkill = selectedSkill;
			// Null means the current language's card list has no entry for this tag; the previous
			// card texts then stay on screen.
			CardTextResources cardRes = currentCardsTextRes.GetCardRes(selectedSkill.Tag);

			if(cardRes != null)
			{
				cardTitleText.text = cardRes.CardName;
				cardDetailsText.text = cardRes.CardDescription;
				// Resource ranks count from 1 while the UI fields count from 0, so Rank1SkillText
				// fills rank0Text and Rank2SkillText fills rank1Text.
				rank0Text.text = cardRes.Rank1SkillText;
				rank1Text.text = cardRes.Rank2SkillText;
			}
			else
			{
				Debug.LogWarning($"Text resources for skill card with tag {selectedSkill.Tag} not available");
			}
		}
	}
}
