/*
 * Empty subclass of EventBase with no members.
 */
using UnityEngine;

public class SetSnapshotEvent : EventBase
{
}
