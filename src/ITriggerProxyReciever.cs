/*
 * Receiver for 2D trigger collisions handed to it through OnTrigger.
 */
using UnityEngine;

public interface ITriggerProxyReciever
{
    void OnTrigger(Collider2D collision);
}
