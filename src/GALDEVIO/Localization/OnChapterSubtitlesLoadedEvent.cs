using UnityEngine;
namespace GALDEVIO.Localization
{
    /// <summary>
    /// Notification event triggering that Chapter subtitles have been loaded.
    /// </summary>
    public class OnChapterSubtitlesLoadedEvent : EventBase { }

    /// <summary>
    /// Content containing CurrentChapterSubtitlesModel.
    /// </summary>
    public class OnChapterSubtitlesLoadedEventContext : EventContextBase
    {
        public readonly SubtitlesTextResources CurrentChapterSubtitlesModel;

        /// <summary>
        /// Readonly so the loaded subtitles cannot be replaced while the event is passed around.
        /// </summary>
        public OnChapterSubtitlesLoadedEventContext(MyBehaviour eventSource, SubtitlesTextResources chapterSubsModel) : base(eventSource)
        {
            CurrentChapterSubtitlesModel = chapterSubsModel;
        }
    }
}
