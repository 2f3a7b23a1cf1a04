/*
 * Declares an EventBase subclass with no members of its own.
 */
using UnityEngine;

public class ActorStopsEvent : EventBase
{
}
