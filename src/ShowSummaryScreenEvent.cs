/*
 * Declares an EventBase subclass without members.
 */
using UnityEngine;

public class ShowSummaryScreenEvent : EventBase
{
}
