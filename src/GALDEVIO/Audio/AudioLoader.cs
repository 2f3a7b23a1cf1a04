using System.Collections.Generic;
using UnityEngine;

namespace GALDEVIO.Audio
{
    /// <summary>
    /// Loads the voice clips of one chapter's dialogues from Resources. The folder follows the
    /// chapter naming of LocalizationTextsLoader: Audio/Dialogues/CH&lt;id&gt; below 111, else
    /// Audio/Dialogues/D&lt;id - 110&gt;. Each clip is named &lt;dialogueID&gt;_&lt;line&gt;, where
    /// dialogueID is the dialogue's index in the chapter's ChapterDialoguesModel and line its
    /// replica index, e.g. 2_0, 2_1.
    /// </summary>
    public class AudioLoader
    {
        public AudioLoader()
        {
        }

        /// <summary>
        /// Returns the clips per dialogue ID, ordered by line; dialogues with no clips are absent.
        /// A chapter with no audio folder gives an empty dictionary.
        /// </summary>
        public Dictionary<int, AudioClip[]> LoadChapterDialoguesAudio(int chapterID)
        {
            string folder = chapterID < 111
                ? string.Format("Audio/Dialogues/CH{0}", chapterID)
                : string.Format("Audio/Dialogues/D{0}", (chapterID - 111) + 1);

            var linesByDialogue = new Dictionary<int, SortedDictionary<int, AudioClip>>();
            AudioClip[] clips = Resources.LoadAll<AudioClip>(folder);

            if (clips != null)
            {
                foreach (AudioClip clip in clips)
                {
                    string[] parts = clip.name.Split('_');
                    int dialogueID, line;
                    if (parts.Length != 2 || !int.TryParse(parts[0], out dialogueID) || !int.TryParse(parts[1], out line))
                    {
                        Debug.LogWarning(string.Format("Dialogue audio clip {0}/{1} is not named <dialogueID>_<line>; skipped.", folder, clip.name));
                        continue;
                    }

                    if (!linesByDialogue.ContainsKey(dialogueID))
                    {
                        linesByDialogue[dialogueID] = new SortedDictionary<int, AudioClip>();
                    }
                    linesByDialogue[dialogueID][line] = clip;
                }
            }

            var result = new Dictionary<int, AudioClip[]>();
            foreach (KeyValuePair<int, SortedDictionary<int, AudioClip>> pair in linesByDialogue)
            {
                result[pair.Key] = new List<AudioClip>(pair.Value.Values).ToArray();
            }
            return result;
        }
    }
}
