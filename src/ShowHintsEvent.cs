/*
 * Declares an empty EventBase subclass.
 */
using UnityEngine;

public class ShowHintsEvent : EventBase
{
}
