/*
 * Serializable subtitle sets, each a tag with a sequence of timed text lines, looked up by tag.
 */
using System.Linq;
using System;

using UnityEngine;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class SubtitlesTextResources
    {
        [Serializable]
        public class SubtitlesModel
        {
            [Serializable]
            public class SubtitleReplicaModel
            {
                /// <summary>
                /// Delay and Length are each line's timing values, read from the data as given.
                /// </summary>
                public float Delay;
                public float Length;
                public string Text;
            }

            public string SubtitleTag;
            public SubtitleReplicaModel[] SubtitleTexts;
        }

        [SerializeField] int chapterNumber;
        public SubtitlesModel[] Subtitles;

        public SubtitlesModel GetSubtitleWithTag(string tag)
        {
            // Returns null when no set has exactly this tag.
            return Subtitles.FirstOrDefault(s => s.SubtitleTag.Equals(tag));
        }
    }
}
