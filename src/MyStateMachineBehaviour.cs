/*
 * Base for animator state behaviours that send and receive EventManager events, using the parent
 * state machine hub as the event source. Subscriptions are recorded in a map keyed by event type
 * and then by source, so each behaviour holds at most one callback per pair. OnDestroy walks that
 * map and unsubscribes every entry through reflection. ParentStateMachine must be assigned before
 * Subscribe, Unsubscribe or Notify is used, because all three pass it as the source.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
/// <summary>
/// Common functionality for stateMachineBehaviours.
/// Will be used as base class for all next step machine behaviours definitions.
/// </summary>
public class MyStateMachineBehaviour : StateMachineBehaviour
{
    [HideInInspector]
    public StateMachineSystemHub ParentStateMachine;

    /// <summary>
    /// Maps event type to source to callback. It stays null until the first subscription, which
    /// lets OnDestroy tell whether any event nodes existed.
    /// </summary>
    protected Dictionary<Type, Dictionary<SystemHubBase, EventManager.Subscriber>> Subscriptions;


    public virtual void OnDestroy()
    {
        UnsubscribeFromEvents();
        if (Subscriptions != null)
            MyBehaviour.NumberOfEventNodesChanged = true;
    }

    public virtual void SubscribeForEvents() { }

    protected virtual void UnsubscribeFromEvents()
    {
        if (Subscriptions == null)
        {
            return;
        }

        foreach (KeyValuePair<Type, Dictionary<SystemHubBase, EventManager.Subscriber>> eventTypeList in Subscriptions)
        {
            foreach (KeyValuePair<SystemHubBase, EventManager.Subscriber> sourceCallback in eventTypeList.Value)
            {
                // Unsubscribe is generic over the event type, so with only a runtime Type the
                // closed method is built by reflection; suppressLog is passed as false.
                typeof(EventManager).GetMethod("Unsubscribe").MakeGenericMethod(eventTypeList.Key).Invoke(null, new object[] { sourceCallback.Value, sourceCallback.Key, false });
            }
        }
        // Cleared after the loops, because removing Dictionary entries during enumeration throws.
        Subscriptions.Clear();
    }

    protected virtual void Notify<T>(EventContextBase context, bool suppressLog = false) where T : EventBase
    {
        EventManager.Notify<T>(context, ParentStateMachine, suppressLog);
    }

    protected virtual void Subscribe<T>(EventManager.Subscriber callback, bool suppressLog = false) where T : EventBase
    {
        AddSubscription<T>(callback, ParentStateMachine, suppressLog);
    }

    protected void AddSubscription<T>(EventManager.Subscriber callback, SystemHubBase eventSource, bool suppressLog) where T : EventBase
    {
        if (Subscriptions == null)
        {
            Subscriptions = new Dictionary<Type, Dictionary<SystemHubBase, EventManager.Subscriber>>();
            MyBehaviour.NumberOfEventNodesChanged = true;
        }
        Dictionary<SystemHubBase, EventManager.Subscriber> forThisEventType;
        if (Subscriptions.ContainsKey(typeof(T)))
        {
            forThisEventType = Subscriptions[typeof(T)];
            // A second callback for the same type and source is logged as an error and not
            // registered, keeping this map and EventManager in step.
            if (forThisEventType.ContainsKey(eventSource))
            {
                Debug.LogError(name + ": already subscribed for event of type " + typeof(T) + " from source " + ((MonoBehaviour)ParentStateMachine).GetInstanceID() + " (" + ((MonoBehaviour)ParentStateMachine).name + ")");
                return;
            }
        }
        else
        {
            forThisEventType = new Dictionary<SystemHubBase, EventManager.Subscriber>();
            Subscriptions[typeof(T)] = forThisEventType;
        }

        forThisEventType.Add(eventSource, callback);

        EventManager.Subscribe<T>(callback, eventSource, suppressLog);
    }

    protected void RemoveSubscription<T>(EventManager.Subscriber callback, SystemHubBase eventSource, bool suppressLog) where T : EventBase
    {
        if (Subscriptions == null || !Subscriptions.ContainsKey(typeof(T)))
        {
            Debug.Log(name + " (" + GetInstanceID() + ") has no subscriptions, nothing to unsubscribe");
            return;
        }

        Dictionary<SystemHubBase, EventManager.Subscriber> forThisEventType = Subscriptions[typeof(T)];
        // The stored callback must equal the given one; delegate equality compares target and
        // method, so the same method group matches.
        if (!forThisEventType.ContainsKey(eventSource) || forThisEventType[eventSource] != callback)
        {
            Debug.LogWarning(name + " trying to unsubscribe callback which is not subscribed for event type " + typeof(T) + " from source " + ((MonoBehaviour)ParentStateMachine).GetInstanceID() + " (" + ((MonoBehaviour)ParentStateMachine).name + ")");
            return;
        }

        forThisEventType.Remove(eventSource);

        EventManager.Unsubscribe<T>(callback, eventSource, suppressLog);
    }

    protected void Unsubscribe<T>(EventManager.Subscriber callback, bool suppressLog = false) where T : EventBase
    {
        RemoveSubscription<T>(callback, ParentStateMachine, suppressLog);
    }
}
