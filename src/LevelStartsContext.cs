/*
 * Event context with one flag saying whether to open the main menu on level load.
 */
using UnityEngine;

public class LevelStartsContext : EventContextBase
{
    public LevelStartsContext(MyBehaviour eventSource, bool openMainMenuOnLevelLoad) : base(eventSource)
    {
        OpenMainMenuOnLevelLoad = openMainMenuOnLevelLoad;
    }

    public bool OpenMainMenuOnLevelLoad { get; set; }
}
