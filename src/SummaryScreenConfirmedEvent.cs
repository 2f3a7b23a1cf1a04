/*
 * Declares an EventBase subclass with no members.
 */
using UnityEngine;

public class SummaryScreenConfirmedEvent : EventBase
{
}
