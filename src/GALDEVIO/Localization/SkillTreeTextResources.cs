/*
 * Serializable display strings for the skill tree: rank, locked and cost labels, plus its prompts.
 */
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class SkillTreeTextResources
    {
        public string RankText;
        public string LockedText;
        public string BloodCostText;
        public string SelectText;
        public string AddStarText;
        public string BackText;
    }
}
