using UnityEngine;

/// <summary>
/// Event raised to update the GUI stage that is occuring for the time it is raised
/// </summary>
public class GUIStageUpdateEvent : EventBase
{
}


/// <summary>
/// Event context that has a variable to contain the new updated stage.
/// </summary>
public class GUIStageUpdateEventContext : EventContextBase
{
    public GUIStageUpdateEventContext(MyBehaviour source, int stage) : base(source)
    {
        // The new GUI stage index that receivers switch to.
        Stage = stage;
    }

    public int Stage;
}
