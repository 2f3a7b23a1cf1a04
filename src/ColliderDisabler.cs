/*
 * While a collider tagged "Player" is inside this trigger, every listed collider is disabled on
 * enter and again on each stay callback. All of them are re-enabled when the player leaves.
 */
using UnityEngine;

/// <summary>
/// Use to disable/enable colliders on trigger 
/// </summary>
public class ColliderDisabler : MyBehaviour
{
    public Collider2D[] CollidersToDisable;

    public void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag != "Player") return;

        for (int i = 0; i < CollidersToDisable.Length; i++)
        {
            CollidersToDisable[i].enabled = true;
        }
    }

    public void OnTriggerStay2D(Collider2D other)
    {
        // Repeating the disable on every stay keeps the colliders off even if something else
        // re-enables them while the player is inside.
        if (other.tag != "Player") return;

        for (int i = 0; i < CollidersToDisable.Length; i++)
        {
            CollidersToDisable[i].enabled = false;
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag != "Player") return;

        for (int i = 0; i < CollidersToDisable.Length; i++)
        {
            CollidersToDisable[i].enabled = false;
        }
    }
}
