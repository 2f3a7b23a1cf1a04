/*
 * Central hub for settings events. Each setting component raises one of these public Action
 * delegates through the static instance, and any code can subscribe with +=. Awake stores this
 * component as the instance, so setting components need it to have run before they raise events.
 * Start attaches a logging handler to every event, so from then on every delegate is non-null.
 */
using System;
using UnityEngine;
using GALDEVIO.Localization;

namespace GALDEVIO.UI
{
    public class SettingsManager : MonoBehaviour
    {
        /// <summary>
        /// Because the delegates are public fields, any caller can also replace or invoke them; the
        /// setting components check for null before they invoke.
        /// </summary>
        public Action<Resolution> OnResolutionChanged;
        public Action<int> OnBrightnessChanged;
        public Action<bool> OnFullscreenChanged;
        public Action<bool> OnBorderlessChanged;
        public Action<bool> OnVSyncChanged;

        public Action<int> OnSfxVolumeChanged;
        public Action<int> OnMusicVolumeChanged;
        public Action<int> OnVoiceVolumeChanged;
        public Action<AvailableLanguages> OnLanguageChanged;
        public Action<bool> OnSubtitlesChanged;

        public Action<bool> OnTutorialsChanged;
        public Action<bool> OnVibrationChanged;
        public Action<bool> OnYAxisInvertChanged;

        /// <summary>
        /// Set in Awake; if several managers exist, the one that wakes last is kept.
        /// </summary>
        public static SettingsManager instance;
        
        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// These handlers only log the new value, for example "Music volume changed to 4", and they
        /// run alongside any other subscribers.
        /// </summary>
        private void Start()
        {
            OnResolutionChanged += (Resolution res) => { Debug.Log(string.Format("Resolution changed to {0}", res)); };
            OnBrightnessChanged += (int value) => { Debug.Log(string.Format("Brightness changed to {0}", value)); };
            OnFullscreenChanged += (bool value) => { Debug.Log(string.Format("Fullscreen changed to {0}", value)); };
            OnBorderlessChanged += (bool value) => { Debug.Log(string.Format("Borderless changed to {0}", value)); };
            OnVSyncChanged += (bool value) => { Debug.Log(string.Format("VSync changed to {0}", value)); };
            OnSfxVolumeChanged += (int value) => { Debug.Log(string.Format("Sfx Volume changed to {0}", value)); };
            OnMusicVolumeChanged += (int value) => { Debug.Log(string.Format("Music volume changed to {0}", value)); };
            OnVoiceVolumeChanged += (int value) => { Debug.Log(string.Format("Voice volume changed to {0}", value)); };
            OnLanguageChanged += (AvailableLanguages value) => { Debug.Log(string.Format("Language changed to {0}", value)); };
            OnSubtitlesChanged += (bool value) => { Debug.Log(string.Format("Subtitles changed to {0}", value)); };
            OnTutorialsChanged += (bool value) => { Debug.Log(string.Format("Tutorials changed to {0}", value)); };
            OnVibrationChanged += (bool value) => { Debug.Log(string.Format("Vibrations changed to {0}", value)); };
            OnYAxisInvertChanged += (bool value) => { Debug.Log(string.Format("Invert Y Axis changed to {0}", value)); };
        }
    }
}
