/*
 * Serializable display strings for the profile and start-game screen and its prompts.
 */
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class StartGameTextResources
    {
        public string SelectProfileText;
        public string LegendaryGunText;
        public string MementosText;
        public string StartGameText;
        public string ConfirmText;
        public string DeleteText;
        public string BackText;
        public string SelectText;
    }
}
