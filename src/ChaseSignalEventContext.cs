/*
 * Event context carrying one integer Signal value supplied by the caller.
 */
using UnityEngine;

public class ChaseSignalEventContext : EventContextBase
{
    public int Signal;

    public ChaseSignalEventContext(MyBehaviour source, int signal) : base(source)
    {
        Signal = signal;
    }
}
