using GALDEVIO;
using UnityEngine;

/// <summary>
/// Event raised in order to set the state of the GUI stages to any value. The state can be something like a tutorial
/// dialgoue message. For each GUI component, there is a given <see cref="ButtonTipDisjunctSignalEventContext"/>, 
/// which follows below.
/// </summary>
public class ButtonTipDisjunctSignalEvent : EventBase
{

}

/// <summary>
/// Event conext for the above class. This context holds information about the state that the GUI tip should obtain
/// for it to start showing dialogue text, that roughly explains it usage. 
/// </summary>
public class ButtonTipDisjunctSignalEventContext : EventContextBase
{
    /// <summary>
    /// SignalTag picks the GUI component; TagSetting turns its tip on or off.
    /// </summary>
    public ButtonTipDisjunctSignalEventContext(MyBehaviour source, string tag, bool setting) : base(source)
    {
        SignalTag = tag;

        TagSetting = setting;
    }

    //The string tag of the component to ch
    public string SignalTag;

    /// <summary>
    /// True switches the tip for SignalTag on, false switches it off.
    /// </summary>
    public bool TagSetting;
}
