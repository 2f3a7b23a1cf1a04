/*
 * Event context carrying one time value, timeToDisable, passed in unchanged.
 */
using UnityEngine;

public class DisableEventContext : EventContextBase
{
    public float timeToDisable;

    public DisableEventContext(MyBehaviour source, float time) : base(source)
    {
        timeToDisable = time;
    }
}
