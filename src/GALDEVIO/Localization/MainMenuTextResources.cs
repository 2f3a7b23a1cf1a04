/*
 * Serializable display strings for the main menu's entries and its select and confirm prompts.
 */
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class MainMenuTextResources
    {
        public string StartGameText;
        public string SettingsText;
        public string CinematicsText;
        public string CreditsText;
        public string QuitText;
        public string SelectText;
        public string ConfirmText;
    }
}
