/*
 * Runs a mover while the interact input is held. A button trigger sends StartMoverEvent and starts
 * listening for the interact release. Either that release or a second trigger sends StopMoverEvent
 * and stops listening.
 */
using UnityEngine;

public class InteractPlatformMovement : MyBehaviour {
    public bool Interacting;
    bool RefreshLoopProtection;
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ButtonTriggerFiresEvent>(OnInteractDown);
    }
    void OnInteractDown(EventContextBase context)
    {
        if (RefreshLoopProtection)
            return;
        if (!Interacting)
        {
            Interacting = true;
            Notify<StartMoverEvent>(new EventContextBase(this));
            Subscribe<InputInteractUpEvent>(OnInteractUp);
        }
        else
        {
            // Any button trigger raised while the stop notification is being handled returns early
            // instead of toggling back on.
            RefreshLoopProtection = true;
            Notify<StopMoverEvent>(new EventContextBase(this));
            RefreshLoopProtection = false;
            Unsubscribe<InputInteractUpEvent>(OnInteractUp);
            Interacting = false;
        }
    }
    void OnInteractUp(EventContextBase context)
    {
        RefreshLoopProtection = true;
        Notify<StopMoverEvent>(new EventContextBase(this));
        RefreshLoopProtection = false;
        Unsubscribe<InputInteractUpEvent>(OnInteractUp);
        Interacting = false;
    }
}
