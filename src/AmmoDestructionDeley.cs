/*
 * Keeps projectiles parked on a damaged object and destroys them all on ItemBrokenEvent. It
 * answers GetDestructionDelayEvent by writing itself into the request context.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmmoDestructionDeley : MyBehaviour
{
    public List<GameObject> ItemsToDestroy = new List<GameObject>();

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.Subscribe<ItemBrokenEvent>(CleanUpObjects, false);
        this.Subscribe<GetDestructionDelayEvent>(OnScriptRequest, false);
    }

    void OnScriptRequest(EventContextBase context) {
        var castedContext = context as DestructionDelayEventContext;
        // An "as" cast gives null for any other context type, so this assignment requires a
        // DestructionDelayEventContext.
        castedContext.DelayScript = this;
    }

    private void CleanUpObjects(EventContextBase context) {
        for (int i = 0; i < ItemsToDestroy.Count; i++) {
            Destroy(ItemsToDestroy[i]);
        }
        // Emptied after destroying, so a later break event starts from an empty list.
        ItemsToDestroy.Clear();
    }
}
