/*
 * Declares an empty subclass of EventBase.
 */
using UnityEngine;

public class ParentInitializedEvent : EventBase
{
}
