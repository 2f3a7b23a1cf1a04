/*
 * Serializable list of tagged quest tip texts with lookup by tag.
 */
using System.Linq;
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class QuestTipsTextResources 
    {
        [Serializable]
        public class QuestTipTextResource
        {
            public string Tag;
            public string TipText;
        }
        public QuestTipTextResource[] TipsTexts;

        public QuestTipTextResource GetResourceByTag(string tag)
        {
            // FirstOrDefault yields null when no tag matches exactly, including case.
            var s = TipsTexts.FirstOrDefault(t => t.Tag.Equals(tag));

            return s;
        }
    }
}
