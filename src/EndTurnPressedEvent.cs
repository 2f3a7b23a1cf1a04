/*
 * Declares an empty EventBase subclass with no added members.
 */
using UnityEngine;

public class EndTurnPressedEvent : EventBase
{
}
