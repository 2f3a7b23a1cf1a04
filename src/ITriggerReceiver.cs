/*
 * Single parameterless callback for an object that reacts to a trigger.
 */
using UnityEngine;

public interface ITriggerReceiver
{
    void receiveTrigger();
}
