/*
 * Pairs an empty request event with a context that sends a subtitles tag out and gives back
 * SubtitlesModel for a handler to fill.
 */
using UnityEngine;
namespace GALDEVIO.Localization
{
    public class ChapterSubtitlesRequestEvent : EventBase { }

    public class ChapterSubtitlesRequestEventContext : EventContextBase
    {
        public readonly string SubtitlesTag;
        /// <summary>
        /// The constructor never sets this, so it stays null unless a handler assigns it.
        /// </summary>
        public SubtitlesTextResources.SubtitlesModel SubtitlesModel;

        /// <summary>
        /// Constructor for Chapter subtitles request event context.
        /// </summary>
        public ChapterSubtitlesRequestEventContext(MyBehaviour eventSource, string subtitlesTag) : base(eventSource)
        {
            SubtitlesTag = subtitlesTag;
        }
    }

}
