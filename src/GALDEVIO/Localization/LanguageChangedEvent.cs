/*
 * Member-less EventBase subclass with an empty constructor, in GALDEVIO.Localization.
 */
namespace GALDEVIO.Localization {
    public class LanguageChangedEvent : EventBase {

		public LanguageChangedEvent() {
		}
	}
}
