/*
 * Localizes the path-select screen in two parts. Static labels are filled per language through
 * localizeTexts. Card and personality texts for a path are filled when the sibling
 * PathSelectScreenConroller raises OnPathSelected. Start subscribes through the controller found
 * in Awake, so it depends on Awake having run first. Path texts use LanguageManager's current
 * language at the moment of selection, so a later language change refreshes only the static
 * labels.
 */
using GALDEVIO.UI.PreLevel;
using TMPro;
using UnityEngine;

namespace GALDEVIO.Localization
{
	public class PathSelectLocalizationController : ScreenLocalizationControllerBase
	{
		[SerializeField] private TMP_Text choosePathTitleText = null;
		[SerializeField] private TMP_Text signatureSkillText = null;
		[SerializeField] private TMP_Text[] selectTexts = null;
		[SerializeField] private TMP_Text[] inspectTexts = null;

		[Space(10)]
		[SerializeField] private TMP_Text skillCardNameText = null;
		[SerializeField] private TMP_Text skillCardDescriptionText = null;

		[Space(10)]
		[SerializeField] private TMP_Text pathNameText = null;
		[SerializeField] private TMP_Text pathSubheadingText = null;
		[SerializeField] private TMP_Text pathDesriptionText = null;

		private PathSelectScreenConroller screenConroller;

		public override void Awake()
		{
			base.Awake();
			// Needs a PathSelectScreenConroller on the same GameObject; without one, the
			// subscription in Start throws.
			screenConroller = base.gameObject.GetComponent<PathSelectScreenConroller>();
		}

		public override void Start()
		{
			base.Start();
			screenConroller.OnPathSelected += onPathSelected;
		}

		private void onPathSelected(SkillControl.SkillPath path)
		{
			updatePathTexts(path);
		}

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			PathSelectTextResources pathSelectResources = new LocalizationTextsLoader().GetPathSelectResources(newLanguage);
			choosePathTitleText.text = pathSelectResources.ChoosePathText;
			signatureSkillText.text = pathSelectResources.SignatureSkillText;

			// selectTexts and inspectTexts are looped separately, so their lengths may differ.
			for (int i = 0; i < selectTexts.Length; i++)
			{
				selectTexts[i].text = pathSelectResources.SelectText;
			}

			for (int i = 0; i < inspectTexts.Length; i++)
			{
				inspectTexts[i].text = pathSelectResources.InspectText;
			}
		}

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			localizeTexts(newLanguage);
		}

		private void updatePathTexts(SkillControl.SkillPath personalityType)
		{
			LocalizationTextsLoader textLoader = new LocalizationTextsLoader();
			// The first entry of the path's card list is the one shown; an empty list makes this
			// index throw.
			CardTextResources cardRes = textLoader.GetCardsResources(personalityType, LanguageManager.instance.GetCurrentLanguage).CardResources[0];
			skillCardNameText.text = cardRes.CardName;
			skillCardDescriptionText.text = cardRes.CardDescription;

			// Reuses the same loader and asks LanguageManager for the language again, rather than
			// taking it from a language-change event.
			PersonalityTextResources personalityRes = textLoader.GetPersonalityTextResources(personalityType, LanguageManager.instance.GetCurrentLanguage);
			pathNameText.text = personalityRes.ClassNameText;
			pathSubheadingText.text = personalityRes.ClassSubheadingText;
			pathDesriptionText.text = personalityRes.ClassDescriptionText;
		}
	}
}
