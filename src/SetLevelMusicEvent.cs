/*
 * Declares an EventBase subclass with an empty body.
 */
using UnityEngine;

public class SetLevelMusicEvent : EventBase
{
}
