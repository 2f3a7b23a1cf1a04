using UnityEngine;

/// <summary>
/// Δεν χρησιμοποιείται πλέον.
/// </summary>
public class EntryTextDisappearedEvent : EventBase
{
}
