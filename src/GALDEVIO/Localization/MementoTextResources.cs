/*
 * Serializable list of title, subtitle and description texts for each memento, looked up by tag.
 */
using System.Linq;
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class MementoTextResources
    {
        [Serializable]
        public class MementoTextResource
        {
            public string MementoTag;
            public string MementoTitleText;
            public string MementoSubtitleText;
            public string MementoDescriptionText;
        }
        public MementoTextResource[] MementoTexts;

        // Methods
        public MementoTextResource GetMementoRes(string tag)
        {
            // Returns null for an unknown tag; the match is case-sensitive.
            return MementoTexts.FirstOrDefault(r => r.MementoTag.Equals(tag));
        }
    }
}
