/*
 * Empty subclass of EventBase with no members of its own.
 */
using UnityEngine;

public class ItemBrokenEvent : EventBase
{
}
