using UnityEngine;

/// <summary>
/// Event raised when the player starts a dialogue.
/// </summary>
public class DialogueStartEvent : EventBase
{

}



/// <summary>
/// Event context that returns the scriptable object of the current running dialogue.
/// </summary>
public class DialogueEventContext : EventContextBase
{
    /// <summary>
    /// Carries the dialogue object that has just started.
    /// </summary>
    public DialogueEventContext(MyBehaviour source, DialogueObject dialogue) : base(source)
    {
        Dialogue = dialogue;
    }

    public DialogueObject Dialogue;
}
