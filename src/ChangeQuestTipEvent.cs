using UnityEngine;
/// <summary>
/// Event raised to change the questtip image.
/// </summary>
public class ChangeQuestTipEvent : EventBase
{
}

/// <summary>
/// Event context that implements the above class
/// </summary>
public class ChangeQuestTipEventContext: EventContextBase
{
    public ChangeQuestTipEventContext(MyBehaviour source,Sprite img): base(source)
    {
        // The quest tip sprite to show.
        ImageToChange = img;
    }

    public Sprite ImageToChange;
}
