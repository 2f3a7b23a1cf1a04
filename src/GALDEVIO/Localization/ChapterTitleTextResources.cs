/*
 * Serializable chapter title and name texts, with a lookup by chapter ID that returns the first
 * exact match.
 */
using System;
using System.Linq;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class ChapterTitleTextResources
    {
        public ChapterTitleTexts[] ChapterTexts;

        public ChapterTitleTexts GetChapterTexts(string tag)
        {
            // Returns null without logging when no CHAPTER_ID matches, and the first match when
            // IDs repeat.
            return ChapterTexts.FirstOrDefault(t => t.CHAPTER_ID.Equals(tag));
        }

        [Serializable]
        public class ChapterTitleTexts
        {
            public string CHAPTER_ID;
            public string ChapterTitleText;
            public string ChapterNameText;
        }
    }
    
}
