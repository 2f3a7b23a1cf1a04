/*
 * Caches the current chapter's subtitle resources when a load event arrives. It answers each
 * subtitle request by writing the entry that matches the request's tag into that request's own
 * context, so the requester reads the answer from the same object right after notifying.
 */
using UnityEngine;

namespace GALDEVIO.Localization
{
    public class ChapterSubtitlesManager : MyBehaviour
    {
        private SubtitlesTextResources currentChapterSubsResources;

        protected override void SubscribeForEvents()
        {
            Subscribe<OnChapterSubtitlesLoadedEvent>(onChapterSubsLoaded);
            Subscribe<ChapterSubtitlesRequestEvent>(provideChapterSubs);
        }

        private void onChapterSubsLoaded(EventContextBase context)
        {
            currentChapterSubsResources = (context as OnChapterSubtitlesLoadedEventContext).CurrentChapterSubtitlesModel;
        }

        private void provideChapterSubs(EventContextBase context)
        {
            ChapterSubtitlesRequestEventContext c = context as ChapterSubtitlesRequestEventContext;
            if (string.IsNullOrEmpty(c.SubtitlesTag))
            {
                Debug.LogError("There is no tag assigned to this narrator speech!");
            }
            else
            {
                Debug.Log(string.Format("Subtitles tag: {0}", c.SubtitlesTag));
            }

            // The lookup runs even when the tag is null or empty. It relies on an
            // OnChapterSubtitlesLoadedEvent having set the cached resources first.
            c.SubtitlesModel = currentChapterSubsResources.GetSubtitleWithTag(c.SubtitlesTag);
        }
    }
}
