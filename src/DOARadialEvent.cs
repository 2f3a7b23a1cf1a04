using UnityEngine;

/// <summary>
/// Event raised as a response to the loading of the Dead Or Alive Radial Fill Bar.
/// </summary>
public class DOARadialEvent : EventBase
{
}
