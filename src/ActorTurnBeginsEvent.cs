/*
 * Empty subclass of EventBase that adds nothing to it.
 */
using UnityEngine;

public class ActorTurnBeginsEvent : EventBase
{
}
