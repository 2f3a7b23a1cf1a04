/*
 * Serializable set of one chapter's dialogues, looked up by tag. GetChapterID turns the 1-based
 * chapterNumber into a 0-based index, so the default of -1 yields -2.
 */
using System;
using UnityEngine;
using System.Linq;

[Serializable]
public class ChapterDialoguesModel : JsonModel
{
    [SerializeField] int chapterNumber = -1;
    public DialogueModel[] ChapterDialogues;

    public int GetChapterID => chapterNumber - 1;

    public DialogueModel GetDialogue(string dialogueTag)
    {
        try
        {
            // First throws when no tag matches; the catch turns that into a null result.
            return ChapterDialogues.First(d => d.DialogueTag.Equals(dialogueTag));
        }
        catch (Exception)
        {
            return null;
        }
    }

    public int GetDialogueID(string dialogueTag)
    {
        // Unlike GetDialogue, this has no catch, so a missing tag throws instead of returning -1.
        var dialogue = ChapterDialogues.First(d => d.DialogueTag.Equals(dialogueTag));
        return Array.IndexOf(ChapterDialogues, dialogue);
    }
}
