/*
 * Serializable plain data holding every fixed label of the character screen.
 * CharacterScreenLocalizationController copies each field into its matching text component.
 */
using System;
using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class CharacterScreenTextResources
    {
        public string JacksPathText;
        public string JacksRevolverText;
        public string ChamberSizeText;
        public string PowerText;
        public string AccurancyText;
        public string WeightText;
        public string SkillLevelText;
        public string SelectText;
        public string InspectText;
        public string ConfirmText;
        public string QuitText;
        public string BackText;
    }
}
