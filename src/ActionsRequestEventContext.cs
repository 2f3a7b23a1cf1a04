using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using GALDEVIO;

/// <summary>
/// EventContext that is passed for responses to ACtionRequestEvents. Contains all Action scriptable objects.
/// </summary>
public class ActionsRequestEventContext : EventContextBase
{
    public ActionsRequestEventContext(MyBehaviour eventSource) : base(eventSource)
    {
    }

    public ActionBase[] AllActions;

    /// <summary>
    /// Prepare a list of BE actions that are available to the Player character
    /// </summary>
    /// <param name="myBehaviour">Reference to the PlayerActor myBehaviour object</param>
    public ActionBase[] GetAvailableActions(MyBehaviour myBehaviour)
    {
        List<ActionBase> requestedActions = new List<ActionBase>();

        // AllActions must be filled by the responder before this is called; a null array throws
        // here, and a null entry throws on IsAvailable.
        foreach (var action in AllActions)
        {
            if (action.IsAvailable(myBehaviour))
                requestedActions.Add(action);
        }

        // Order is fixed after filtering, so actions the player cannot use never take a slot in
        // the front positions.
        reorderActions(requestedActions);

        return requestedActions.ToArray();
    }

    void reorderActions(List<ActionBase> list)
    {
        // Each type found is swapped into the next free front slot; types not present leave no
        // gap.
        int orderIndex = 0;//The index in the list where the action will be moved to if found. Also to bi increased after each succesfull action move.

        // Only one attack takes the first slot: Shoot if available, else Melee, else Bloodsuck.
        var action = list.FirstOrDefault(i => i.GetActionType == TurnBasedControlComponent.ActionType.Shoot);

        if (action == null)
        {
            action = list.FirstOrDefault(i => i.GetActionType == TurnBasedControlComponent.ActionType.Melee);
            if (action == null)
                action = list.FirstOrDefault(i => i.GetActionType == TurnBasedControlComponent.ActionType.Bloodsuck);
        }


        // Only the first action of each type is moved; duplicates of a type stay where the swaps
        // leave them.
        if (action != null)
        {
            // A swap, not an insert, so the action displaced from the front slot lands at the old
            // index and the rest keep no stable order.
            swapListItems(list.IndexOf(action), orderIndex, list);
            orderIndex++;
        }

        // Resulting front order is attack, SecondaryShoot, Move, Reload, Dynamite, Heal, skipping
        // any type not present.
        action = list.FirstOrDefault(i => i.GetActionType == TurnBasedControlComponent.ActionType.SecondaryShoot);
        if (action != null)
        {
            swapListItems(list.IndexOf(action), orderIndex, list);
            orderIndex++;
        }

        action = list.FirstOrDefault(i => i.GetActionType == TurnBasedControlComponent.ActionType.Move);
        if (action != null)
        {
            swapListItems(list.IndexOf(action), orderIndex, list);
            orderIndex++;
        }

        action = list.FirstOrDefault(i => i.GetActionType == TurnBasedControlComponent.ActionType.Reload);
        if (action != null)
        {
            swapListItems(list.IndexOf(action), orderIndex, list);
            orderIndex++;
        }

        action = list.FirstOrDefault(i => i.GetActionType == TurnBasedControlComponent.ActionType.Dynamite);

        if (action != null)
        {
            swapListItems(list.IndexOf(action), orderIndex, list);
            orderIndex++;
        }

        action = list.FirstOrDefault(i => i.GetActionType == TurnBasedControlComponent.ActionType.Heal);
        if (action != null)
        {
            swapListItems(list.IndexOf(action), orderIndex, list);
            orderIndex++;
        }
    }

    /// <summary>
    /// Swapping an index with itself leaves the list unchanged, which happens when an action
    /// already sits at its slot.
    /// </summary>
    void swapListItems(int id1, int id2, List<ActionBase> list)
    {
        var temp = list[id1];
        list[id1] = list[id2];
        list[id2] = temp;
    }
}
