/*
 * Declares an EventBase subclass with no added members.
 */
using UnityEngine;

public class NarratorSubtitlesEvent : EventBase
{
}
