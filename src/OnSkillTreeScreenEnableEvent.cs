/*
 * Declares two payload-free events and a context that hands a single chosen SkillControl.SkillPath
 * value to whichever handler receives it.
 */
using GALDEVIO;
using GALDEVIO.UI;
using UnityEngine;

public class OnSkillTreeScreenEnable : EventBase { }

/// <summary>
/// Event raised to open choosePath screen.
/// </summary>
public class OpenPathSelectEvent : EventBase
{
}


public class PathEventContext : EventContextBase
{
    public PathEventContext(MyBehaviour source, SkillControl.SkillPath path) : base(source)
    {
        SelectedPath = path;
    }

    
    public SkillControl.SkillPath SelectedPath;
}
