/*
 * Debris that hides its listed objects shortly after an object whose name contains TriggerName
 * enters its trigger, and shows them again when a respawn starts. Once the player reaches a
 * respawn point after the debris was cleared, the respawn handler is dropped, so later respawns
 * leave the debris hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClearableDebris : MyBehaviour
{
    public List<GameObject> ObjectsToDisable;
    public string TriggerName;
    public bool Cleared;
    public BoxCollider2D Collider;

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.name.Contains(TriggerName))
        {
            Cleared = true;
            // The objects are hidden 0.6 seconds later on Timeline, not at once.
            StartCoroutine(DisableAfterTime(0.6f));
        }
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<RespawnStartsEvent>(OnRespawn);
        Subscribe<PlayerEntersRespawnPointEvent>(OnRespawnPointEnter);
    }

    private void OnRespawnPointEnter(EventContextBase context)
    {
        if(Cleared)
        {
            Unsubscribe<RespawnStartsEvent>(OnRespawn);
        }
    }

    private void OnRespawn(EventContextBase context)
    {
        for (int i = 0; i < ObjectsToDisable.Count; i++)
        {
            ObjectsToDisable[i].SetActive(true);
        }
    }

    public IEnumerator DisableAfterTime(float time)
    {
        yield return Timeline.WaitForSeconds(time);
        for (int i = 0; i < ObjectsToDisable.Count; i++)
        {
            ObjectsToDisable[i].SetActive(false);
        }
    }
}
