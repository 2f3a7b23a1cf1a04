using UnityEngine;

/// <summary>
/// Eventcontext of action wheel toggle event
/// </summary>
public class ActionWheelToggleEventContext: EventContextBase
{

    public ActionWheelToggleEventContext(MyBehaviour source, 
        bool toggle,PlayerActor act) 
        : base(source)
    {
        // The same constructor serves both showing and hiding the wheel; the flag decides which.
        Toggle = toggle;
        CurrentActor = act;
    }

    //whether to toggle it ot not
    public bool Toggle;

    //It carries a reference to the current actor
    public PlayerActor CurrentActor;
}
