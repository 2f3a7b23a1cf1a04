/*
 * EventBase subclass with an empty body.
 */
using UnityEngine;

public class GetDestructionDelayEvent : EventBase
{
	
}
