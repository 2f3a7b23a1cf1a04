/*
 * Event context with no fields beyond EventContextBase; it only forwards the source.
 */
using UnityEngine;

public class AllGuiWindowsCloseContext : EventContextBase
{
    public AllGuiWindowsCloseContext(MyBehaviour eventSource) : base(eventSource)
    {
    }
}
