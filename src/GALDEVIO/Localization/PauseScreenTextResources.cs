/*
 * Serializable display strings for the pause screen: its title, menu entries, and the restart and
 * exit choices.
 */
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class PauseScreenTextResources
    {
        public string PauseText;
        public string ResumeText;
        public string CharacterScreenText;
        public string CollectiblesText;
        public string SettingsText;
        public string RestartCheckpointText;
        public string RestartLevelText;
        public string ExitMenuText;
        public string ExitToDesktopText;
    }
}
