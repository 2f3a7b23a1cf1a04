using UnityEngine;
/// <summary>
/// Implementation of a generic event subject
/// </summary>
public class GeneralMessageEvent : EventBase
{ }

/// <summary>
/// Denotes the Event subject context.
/// </summary>
public class GeneralMessageEventContext : EventContextBase
{
    public GeneralMessageEventContext(MyBehaviour source, string msg) : base(source)
    {
        // Free text message; receivers read its meaning from the string.
        Message = msg;
    }

    public string Message;
}
