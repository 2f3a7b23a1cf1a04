using UnityEngine;
/// <summary>
/// Event raised to update the AP of the player
/// </summary>
public class UpdateAPEvent:EventBase
{
}


/// <summary>
/// EventContext for the UpdateAPEvent
/// </summary>
public class APEventContext : EventContextBase
{
    public APEventContext(MyBehaviour source, int ap, int selected) : base(source)
    {
        // ApCount is the total AP; SelectedAP is the share chosen for the current action.
        ApCount = ap;
        SelectedAP = selected;
    }
    public int ApCount;
    public int SelectedAP;
}
