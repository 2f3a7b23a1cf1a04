/*
 * Empty EventBase subclass; it declares no fields or methods.
 */
using UnityEngine;

public class ActorMovesEvent : EventBase
{
}
