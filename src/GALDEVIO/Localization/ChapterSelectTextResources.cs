/*
 * Serializable chapter-select data: one shared locked label, plus pairs of chapter ID and name
 * text, with no lookup method.
 */
using System;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class ChapterSelectTextResources
    {
        public string LockedText;
        public ChapterSelectTextResource[] ChapterNames;

        [Serializable]
        public class ChapterSelectTextResource
        {
            public string ChapterID;
            public string ChapterNameText;
        }
    }
    
}
