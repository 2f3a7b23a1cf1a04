/*
 * Event context carrying one integer, ProfileIndex, supplied by the caller.
 */
using UnityEngine;

public class LoadLevelEventContext : EventContextBase
{
    public int ProfileIndex;
    public LoadLevelEventContext(MyBehaviour source, int index) : base(source)
    {
        ProfileIndex = index;
    }
}
