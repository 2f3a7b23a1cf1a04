/*
 * Base for screen controllers: subscribes to LanguageChangedEvent and passes the new language from
 * the event context to the subclass's onLanguageChanged.
 */
namespace GALDEVIO.Localization
{
	public abstract class ScreenLocalizationControllerBase : MyBehaviour
	{
		protected override void SubscribeForEvents()
		{
			base.Subscribe<LanguageChangedEvent>(onLanguageChangedInternal);
		}

		private void onLanguageChangedInternal(EventContextBase context)
		{
			// The as-cast yields null for any other context type, so this handler works only with
			// a LanguageChangedEventContext.
			LanguageChangedEventContext languageContext = context as LanguageChangedEventContext;
			AvailableLanguages newLanguage = languageContext.GetNewLanguage;

			onLanguageChanged(newLanguage);
		}

		/// <summary>
		/// Subclasses put the text writing here and usually call it from onLanguageChanged.
		/// </summary>
		protected abstract void localizeTexts(AvailableLanguages newLanguage);
		protected abstract void onLanguageChanged(AvailableLanguages newLanguage);
	}
}
