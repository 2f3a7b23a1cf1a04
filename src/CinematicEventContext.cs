/*
 * Event context carrying one message string, stored unchanged as MessageSent.
 */
using UnityEngine;

public class CinematicEventContext : EventContextBase
{
    public string MessageSent;
    public CinematicEventContext(MyBehaviour eventSource, string msg) : base(eventSource)
    {
        MessageSent = msg;
    }
}
