/*
 * Carries the newly chosen AvailableLanguages value, which is fixed at construction in a private
 * field.
 */
namespace GALDEVIO.Localization {
    public class LanguageChangedEventContext : EventContextBase {
        private AvailableLanguages newLanguage;

        public LanguageChangedEventContext(MyBehaviour eventSource, AvailableLanguages newLanguage) : base(eventSource) {
            this.newLanguage = newLanguage;
        }

        /// <summary>
        /// Read-only accessor with no setter, so the value cannot change later.
        /// </summary>
        public AvailableLanguages GetNewLanguage { get { return newLanguage; } }
    }
}
