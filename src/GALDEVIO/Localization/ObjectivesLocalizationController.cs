/*
 * Keeps the objective text resources for the current language. On a language change it reloads
 * them and sends OnLanguageChanged subscribers the entry for the most recently requested tag.
 */
using System;
using UnityEngine;
using TMPro;

namespace GALDEVIO.Localization
{
	public class ObjectivesLocalizationController : ScreenLocalizationControllerBase
	{
		public Action<ArenaObjectivesTextResources.ObjectiveTextResource> OnLanguageChanged;

		private ArenaObjectivesTextResources currentObjectivesResources;
		private string lastRequestedTag;

		public ArenaObjectivesTextResources.ObjectiveTextResource GetObjectiveTextResource(string tag)
		{
			lastRequestedTag = tag;
			// Throws if called before localizeTexts has loaded resources, since
			// currentObjectivesResources starts as null.
			return currentObjectivesResources.GetObjectiveTextResource(tag);
		}

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			currentObjectivesResources = new LocalizationTextsLoader().GetArenaObjectivesTextResources(newLanguage);

			// Skipped until some tag has been requested. The re-lookup passes null to subscribers
			// if the tag is missing in the new language.
			if (OnLanguageChanged != null && lastRequestedTag != null)
			{
				OnLanguageChanged(GetObjectiveTextResource(lastRequestedTag));
			}
		}

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			localizeTexts(newLanguage);
		}
	}
}
