/*
 * Declares an EventBase subclass that adds no members.
 */
using UnityEngine;

public class HoneyAddingFinishedEvent : EventBase
{
}
