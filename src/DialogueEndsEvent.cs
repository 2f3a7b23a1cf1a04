using UnityEngine;

/// <summary>
/// Event denoting the end of a dialogue. Its frequently used to initate a
/// procedure depending on the dialogue that ended.
/// </summary>
public class DialogueEndsEvent : EventBase
{
}



/// <summary>
/// The context implementing the DialogueEndsEvent. It returns the ending dialogue.
/// </summary>
public class DialogueEndsEventContext : EventContextBase
{
    /// <summary>
    /// Kept for callers that still pass a hub; this overload leaves Dialogue null.
    /// </summary>
    [System.Obsolete]
    public DialogueEndsEventContext(MyBehaviour source, DialogueSystemHub endingDialogue) : base(source)
    {
        EndingDialogue = endingDialogue;
    }

    /// <summary>
    /// This overload leaves EndingDialogue null, so receivers should check the field set by the
    /// overload they expect.
    /// </summary>
    public DialogueEndsEventContext(MyBehaviour source, DialogueObject dialogue) : base(source)
    {
        Dialogue = dialogue;
    }

    public DialogueSystemHub EndingDialogue;

    public DialogueObject Dialogue;

    /// <summary>
    /// Always zero; no stage advancement is carried.
    /// </summary>
    public int StageAdvancement { get { return 0; } }
}
