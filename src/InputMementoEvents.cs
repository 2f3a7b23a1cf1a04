using GALDEVIO;
using UnityEngine;
/// <summary>
/// Notification event, called on horizontal and vertical arrow key input respectively.
/// </summary>
public class InputMementoScreenHorizontal:EventBase
{
    /// <summary>
    /// No payload; the event type alone says which input happened.
    /// </summary>
    public InputMementoScreenHorizontal() : base()
    { }
}

/// <summary>
/// Notification event, called on horizontal and vertical arrow key input respectively.
/// </summary>
public class InputMementoScreenVertical : EventBase
{
    public InputMementoScreenVertical() : base()
    { }
}
/// <summary>
/// Notification event, called on pressing of the enter key.
/// </summary>
public class InputMementoConfirmEvent : EventBase
{
    public InputMementoConfirmEvent() : base()
    { }
}
