/*
 * Caches the memento text resources for the last language passed to localizeTexts and exposes them
 * through the getter. The getter returns null until that first load happens.
 */
namespace GALDEVIO.Localization
{
	public class MementoScreenLocalizationController : ScreenLocalizationControllerBase
	{
		private MementoTextResources currentMementoRes;
		public MementoTextResources GetMementoRes
		{
			get
			{
				return currentMementoRes;
			}
		}

		protected override void localizeTexts(AvailableLanguages newLanguage)
		{
			currentMementoRes = new LocalizationTextsLoader().GetMementoTextResources(newLanguage);
		}

		protected override void onLanguageChanged(AvailableLanguages newLanguage)
		{
			localizeTexts(newLanguage);
		}
	}
}
