/*
 * EventBase subclass with no fields or methods.
 */
using UnityEngine;

public class ShowHealthBarsEvent : EventBase
{
}
