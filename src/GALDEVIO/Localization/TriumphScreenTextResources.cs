/*
 * Serializable display strings for the end-of-encounter screen. It holds the score and damage
 * labels and the names of the three encounter types.
 */
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class TriumphScreenTextResources
    {
        public string TriumphText;
        public string EncounterTypeText;
        public string TotalScoreText;
        public string BloodText;
        public string PistolDamageText;
        public string MeleeDamageText;
        public string ExplosiveDamageText;
        public string EliminationType;
        public string SurvivalType;
        public string ReachTargetType;
    }
}
