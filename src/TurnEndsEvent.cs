/*
 * Empty EventBase subclass with no added members.
 */
using UnityEngine;

public class TurnEndsEvent : EventBase
{
}
