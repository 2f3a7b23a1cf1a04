/*
 * Empty subclass of EventBase; the type itself carries no data.
 */
using UnityEngine;

public class ActionFinishedEvent : EventBase
{
}
