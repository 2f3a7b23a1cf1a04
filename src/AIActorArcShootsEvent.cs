/*
 * Declares an empty EventBase subclass that adds no members.
 */
using UnityEngine;

public class AIActorArcShootsEvent : EventBase
{
}
