/*
 * Declares an EventBase subclass with no fields or methods of its own.
 */
using UnityEngine;

public class AIActorShootsEvent : EventBase
{
}
