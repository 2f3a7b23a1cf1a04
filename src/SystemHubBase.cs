using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// System Hub that has some automatic EventLoop detection and protection
/// </summary>
[DisallowMultipleComponent]
public abstract class SystemHubBase : MyBehaviour
{
    /// <summary>
    /// Altough not unmistakable, this double flag is designed to give the SystemHub the ability to avoid Event Loops that can occur when SystemHub subscribes and forwardsn the same Event internally, and externally
    /// </summary>
    private class SubscribedFlags {
        public bool SubscribedToExternalEvents = false;
        public bool SubscribedToInternalEvents = false;
    }

    [SerializeField] [ReadOnly]
    [Tooltip("This SystemHub is currently preventing Event Loops that can occur when the SystemHub subscribes the same Event type externally (on his parent) and internally (on itself, as child). This is switched on automatically.")]
    private bool EventLoopProtectionOn = false;
    /// <summary>
    /// Filled by ConsiderEventLoopProtection; once protection is on it is no longer updated.
    /// </summary>
    private Dictionary<System.Type, SubscribedFlags> EventLoopDangerList = new Dictionary<System.Type, SubscribedFlags>();


    public override void Awake()
    {
        base.Awake();
        IsSystemHub = true;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    /// <summary>
    /// Sends an event to all subscribers + parents
    /// </summary>
    public override void Notify<T>(EventContextBase context, bool suppressLog = false)
    {
        // With protection on, a context that already passed this hub is dropped and not sent
        // again.
        if (!ProtectFromEventLoops(context, "Notify", typeof(T).ToString()))
            return;

        // Notifying targets the parent hub, so the event goes up the hierarchy.
        EventManager.Notify<T>(context, ParentSystemHub, suppressLog);
    }

    /// <summary>
    /// Sends an event to all subscribers in children instances
    /// </summary>
    public void NotifyChildren<T>(EventContextBase context, bool suppressLog = false) where T : EventBase
    {
        if (!ProtectFromEventLoops(context, "NotifyChildren", typeof(T).ToString()))
            return;

        // Notifying with this hub as target reaches subscribers that subscribed as children of
        // this hub.
        EventManager.Notify<T>(context, this, suppressLog);
    }

    /// <summary>
    /// Subscribe for external events targeting this instance
    /// </summary>
    sealed protected override void Subscribe<T>(EventManager.Subscriber callback, bool suppressLog = false)
    {
        // Subscribing on the parent counts as external for loop detection.
        ConsiderEventLoopProtection(typeof(T), false);
        AddSubscription<T>(callback, this.ParentSystemHub, suppressLog);
    }

    /// <summary>
    /// Subscribe as parent for events sent from child instances of specified system
    /// </summary>
    protected void SubscribeAsChild<T>(EventManager.Subscriber callback, SystemHubBase systemHubToSubscribeTo, bool suppressLog = false) where T : EventBase
    {
        ConsiderEventLoopProtection(typeof(T), true);
        AddSubscription<T>(callback, systemHubToSubscribeTo, suppressLog);
    }

    /// <summary>
    /// Callback only: the hub listens to its own children, so it is itself the hub subscribed to.
    /// </summary>
    protected void SubscribeAsChild<T>(EventManager.Subscriber callback) where T : EventBase
    {
        SubscribeAsChild<T>(callback, this);
    }

    protected void UnsubscribeAsChild<T>(EventManager.Subscriber callback) where T : EventBase
    {
        UnsubscribeAsChild<T>(callback, this);
    }

    /// <summary>
    /// Unsubscribe as parent from events sent from child instances of specified system
    /// </summary>
    protected void UnsubscribeAsChild<T>(EventManager.Subscriber callback, SystemHubBase systemHubToUnsubscribeFrom, bool suppressLog = false) where T : EventBase
    {
        RemoveSubscription<T>(callback, systemHubToUnsubscribeFrom, suppressLog);
    }

    /// <summary>
    /// This is an extremely effective shortcut to forwarding an event to parents.
    /// The event sent from sourceSystemHub will be sent to this SystemHub's parents.
    /// </summary>
    protected void ForwardEvent<T>(SystemHubBase sourceSystemHub, bool suppressLog = false) where T : EventBase
    {
        // Forwarding events from the parent back up to the parent would loop, so it is refused and
        // logged.
        if (sourceSystemHub == ParentSystemHub)
        {
            LogForwardingError();
            return;
        }
        SubscribeAsChild<T>(EventForwarder<T>, sourceSystemHub, suppressLog);
    }

    /// <summary>
    /// No source: forward this hub's own children's events up to its parents.
    /// </summary>
    protected void ForwardEvent<T>() where T : EventBase
    {
        ForwardEvent<T>(this);
    }

    /// <summary>
    /// Use this to stop Forwarding T Event from sourceSystemHub
    /// </summary>
    protected void StopForwardingEvent<T>(SystemHubBase sourceSystemHub, bool suppressLog = false) where T : EventBase
    {
        UnsubscribeAsChild<T>(EventForwarder<T>, sourceSystemHub, suppressLog);
    }

    private void EventForwarder<T>(EventContextBase context) where T : EventBase
    {
        // Logging is suppressed so each forwarded hop does not log the event again.
        Notify<T>(context, true);
    }

    /// <summary>
    /// This is a shortcut to forwarding an event coming from parents to children.
    /// When sourceSystemHub is null, the SystemHub forwards events coming from ANYWHERE to his children.
    /// When sourceSystemHub is set, the SystemHub only forwards events coming from that certain system to his children.
    /// </summary>
    protected void ForwardEventToChildren<T>(SystemHubBase sourceSystemHub = null, bool suppressLog = false) where T : EventBase
    {
        // A hub forwarding its own child events back to its children is refused, as this would
        // recurse.
        if (sourceSystemHub == this)
        {
            LogForwardingError();
            return;
        }
        // With no source, events arriving from the parent are forwarded; otherwise only those from
        // the given hub.
        if (sourceSystemHub == null) {
            Subscribe<T>(EventForwarderToChildren<T>, suppressLog);
        } else {
            SubscribeAsChild<T>(EventForwarderToChildren<T>, sourceSystemHub, suppressLog);
        }
    }

    /// <summary>
    /// Stops the forwarding of events to children
    /// </summary>
    protected void StopForwardingEventToChildren<T>(SystemHubBase sourceSystemHub = null, bool suppressLog = false) where T : EventBase
    {
        if (sourceSystemHub == null)
        {
            Unsubscribe<T>(EventForwarderToChildren<T>, suppressLog);
        }
        else
        {
            UnsubscribeAsChild<T>(EventForwarderToChildren<T>, sourceSystemHub, suppressLog);
        }
    }

    private void EventForwarderToChildren<T>(EventContextBase context) where T:EventBase
    {
        NotifyChildren<T>(context, true);
    }

    protected override void CacheSystemHub()
    {

        // Locate THE parent system hub, and cache it in that variable
        if (transform.parent != null)
            ParentSystemHubObject = transform.parent.GetComponentInParent<SystemHubBase>();

        if (ParentSystemHubObject == null)
        {

            // A hub with no parent hub falls back to the object tagged MasterSystemHub; if none
            // exists the parent stays null.
            GameObject mshObject = GameObject.FindGameObjectWithTag("MasterSystemHub");
            if (mshObject == null)
            {
                LogError("MasterSystemHub not found! Please create a System Hub object with this tag.");
            }
            else
            {
                ParentSystemHubObject = mshObject.GetComponent<SystemHubBase>();
                if (ParentSystemHubObject == null)
                {
                    LogError("MasterSystemHub not found! Please create a System Hub object with this tag.");
                }
            }
        }
    }

    /// <summary>
    /// Checks the EventContextBase - Routers variable: has this EventContext already passed this SystemHub? If yes, return false, this is an Event Loop and it should be protected from.
    /// </summary>
    protected bool ProtectFromEventLoops(EventContextBase context, string callerName, string eventTypeName)
    {
        if (EventLoopProtectionOn)
        {
            // Each context keeps the hubs it passed; a second visit to this hub means a loop.
            if (context.Routers.Contains(this))
            {
                Log(callerName + " of " + name + " (" + GetInstanceID() + ") protecting event loop of " + eventTypeName);
                return false;
            }
            context.Routers.Add(this);
        }
        return true;
    }

    private void ConsiderEventLoopProtection(System.Type eventType, bool subscribingAsChild)
    {
        // Protection, once on, is never turned off for this hub.
        if (EventLoopProtectionOn)
            return;

        if (!EventLoopDangerList.ContainsKey(eventType))
            EventLoopDangerList[eventType] = new SubscribedFlags();

        if (subscribingAsChild)
            EventLoopDangerList[eventType].SubscribedToInternalEvents = true;
        else
            EventLoopDangerList[eventType].SubscribedToExternalEvents = true;

        // Protection turns on only when one event type has both a parent and a self subscription.
        if (EventLoopDangerList[eventType].SubscribedToExternalEvents && EventLoopDangerList[eventType].SubscribedToInternalEvents)
        {
            Log(name + " " + GetInstanceID() + ": turning EventLoopProtection on because of " + eventType);
            EventLoopProtectionOn = true;
        }
    }

    private void LogForwardingError()
    {
        LogError("Event is being forwarded back to the system it came from! This is probably incorrect and may result in recursion. SystemHub: " + name + " (" + GetInstanceID() + ")");
    }
}
