/*
 * Holds one chapter's speech bubble texts, each keyed by a tag.
 */
using System.Linq;
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    public class SpeechBubblesModel
    {
        [Serializable]
        public class SpeechBubbleModel
        {
            public string BubbleTag;
            public string BubbleText;
        }
        public SpeechBubbleModel[] ChapterBubbles;
        [SerializeField] int chapterNumber = -1;

        public SpeechBubbleModel GetBubbleByTag(string bubbleTag)
        {
            try
            {
                // First throws when nothing matches; the catch returns null instead, so callers
                // must handle a null bubble.
                return ChapterBubbles.First(d => d.BubbleTag.Equals(bubbleTag));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
