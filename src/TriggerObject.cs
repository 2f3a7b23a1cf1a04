/*
 * Adds only a TriggerMessage string to its behaviour base.
 */
using UnityEngine;
public class TriggerObject : MyBehaviour
{
	public string TriggerMessage;
}
