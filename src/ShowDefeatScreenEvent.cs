/*
 * Declares an EventBase subclass that adds nothing.
 */
using UnityEngine;

public class ShowDefeatScreenEvent : EventBase
{
}
