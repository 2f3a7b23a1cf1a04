/*
 * Event context whose LevelInfo starts unset; the constructor assigns nothing to it.
 */
using UnityEngine;

public class RequestLevelInfoEventContext : EventContextBase
{
    public LevelInfo Info;
    public RequestLevelInfoEventContext(MyBehaviour source):base(source)
    {

    }
}
