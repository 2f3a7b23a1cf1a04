/*
 * Keeps the current language in a static single instance and announces every change with
 * LanguageChangedEvent. Start selects ENGLISH_GB, so listeners receive a first notification at
 * startup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GALDEVIO.Localization
{
    public class LanguageManager : MyBehaviour
    {
        public static LanguageManager instance;

        public AvailableLanguages GetCurrentLanguage
        {
            get
            {
                return currentLanguage;
            }
        }
        private AvailableLanguages currentLanguage;

        public override void Awake()
        {
            base.Awake();
            // Each Awake overwrites the static, so with several managers the last one to wake
            // wins.
            instance = this;
        }

        public override void Start()
        {
            base.Start();
            ChangeCurrentLanguage(AvailableLanguages.ENGLISH_GB);
        }

        public void ChangeCurrentLanguage(AvailableLanguages newLanguage)
        {
            currentLanguage = newLanguage;
            Notify<LanguageChangedEvent>(new LanguageChangedEventContext(this, newLanguage));
        }
    }
}
