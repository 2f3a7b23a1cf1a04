/*
 * Common base for event payloads, recording the source behaviour and its ParentSystemHub at
 * construction, with an empty Routers list and Recieved starting false.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventContextBase
{
    public MyBehaviour Source;
    public SystemHubBase SourceSystemHub;
    public List<SystemHubBase> Routers = new List<SystemHubBase>();
    public bool Recieved;

    public EventContextBase(MyBehaviour eventSource)
    {
        Source = eventSource;
        SourceSystemHub = eventSource.ParentSystemHub;
        Recieved = false;
    }
}
