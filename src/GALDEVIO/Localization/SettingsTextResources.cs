/*
 * Serializable display strings for the settings screen. The fields cover display options
 * (resolution, brightness, window modes, vsync), the three volume channels, language and
 * subtitles, tutorial and vibration toggles, axis inversion, controller and keyboard remapping,
 * and the prompt labels for selecting, changing, adjusting, confirming and going back.
 */
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class SettingsTextResources
    {
        public string SettingsText;
        public string ResolutionText;
        public string BrightnessText;
        public string FullscreenText;
        public string BorderlessText;
        public string VSyncText;
        public string SfxVolumeText;
        public string MusicVolumeText;
        public string VoiceVolumeText;
        public string LanguageText;
        public string SubtitlesText;
        public string TutorialsText;
        public string VibrationText;
        public string InvertYAxisText;
        public string RemapControllerText;
        public string RemapKeyboardText;
        public string SelectText;
        public string ChangeText;
        public string BackText;
        public string AdjustText;
        public string ConfirmText;
    }
}
