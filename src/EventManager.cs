/*
 * Routes events through a static registry keyed first by the event type's full name and then by a
 * system hub's instance ID, each pair holding one EventBase instance created on first
 * subscription. Subscribe, Unsubscribe and Notify all resolve that same pair, so a notification
 * reaches only callbacks registered with the same event type and hub. Entries are never removed,
 * even after their last subscriber leaves. With Logging on, each call also prints the method and
 * its caller.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class EventManager
{
    #region Notes

    //Dictionary with:
    //string key(class name of event type)   Dictionary with:  int key(instance id of source), class object

    #endregion


    #region Fields

    private static Dictionary<string, Dictionary<int, object>> EventInstanceStorage = new Dictionary<string, Dictionary<int, object>>();

    /// <summary>
    /// Master switch read first by both logging helpers; while false they return at once and build
    /// no stack frames.
    /// </summary>
    private static bool Logging = false;

    /// <summary>
    /// Signature every event callback must match; EventBase keeps these in one multicast delegate.
    /// </summary>
    public delegate void Subscriber(EventContextBase context);

    #endregion


    #region Public Methods

    //Subscribe(name of event type from which Notify() will be called, responding method, source)
    public static void Subscribe<T>(Subscriber callback, SystemHubBase sourceSystemHub, bool suppressLog = false) where T : EventBase
    {
        // ToString on a Type gives its namespace-qualified name, which becomes the outer key.
        string classTypeToSubescribeFrom = typeof(T).ToString();
        // Keying by instance ID lets one event type hold a separate instance, and subscriber list,
        // per hub.
        int sourceInstanceID = sourceSystemHub.GetInstanceID();

        LogEventManagerMethodCall(suppressLog, sourceSystemHub, classTypeToSubescribeFrom);

        // Three cases: known type and hub reuse the instance, known type with a new hub adds one,
        // and a new type creates the inner table too.
        if(EventInstanceStorage.ContainsKey(classTypeToSubescribeFrom))
        {
            T eventClass;

            Dictionary<int, object> eventInstancesForSources = EventInstanceStorage[classTypeToSubescribeFrom];
            if(eventInstancesForSources.ContainsKey(sourceInstanceID))
            {
                // Entries under this key are only ever created from typeof(T), so the cast
                // matches.
                eventClass = (T)eventInstancesForSources[sourceInstanceID];

                Log("[EventManager] The instance of " + classTypeToSubescribeFrom + " for source ID: " + sourceInstanceID + " (" + sourceSystemHub.name + ") already exists. Just adding a subscriber.", suppressLog);
            }
            else
            {
                //event type exists but not for this source, create a new event class,
                Log("[EventManager] The instance of " + classTypeToSubescribeFrom + " exists, but not for source ID: " + sourceInstanceID + " (" + sourceSystemHub.name + "). Adding a new Source ID-Event instance pair and subscribing.", suppressLog);
                // Activator.CreateInstance needs a public parameterless constructor on T; every
                // event class shown relies on the default one.
                eventClass = (T)System.Activator.CreateInstance(typeof(T));

                eventInstancesForSources.Add(sourceInstanceID, eventClass);
            }

            //add the subscriber with the new source eventContext
            eventClass.Subscribe(callback);
        }
        else
        {
            //event type doesn't exist, create a new one, add the source and then the subscriber
            Log("[EventManager] Creating new instance for " + classTypeToSubescribeFrom + " and adding subscriber for source ID: " + sourceInstanceID + " (" + sourceSystemHub.GetInstanceID() + ")", suppressLog);
            T eventClass = (T)System.Activator.CreateInstance(typeof(T));

            eventClass.Subscribe(callback);

            Dictionary<int, object> eventInstanceForSource = new Dictionary<int, object>();
            eventInstanceForSource.Add(sourceInstanceID, eventClass);

            EventInstanceStorage.Add(classTypeToSubescribeFrom, eventInstanceForSource);

        }
    }

    /// <summary>
    /// Drops the callback from the instance for this type and hub; an unknown hub is skipped
    /// without a log, an unknown type logs a warning when logging is on, and the instance stays
    /// stored even when empty.
    /// </summary>
    public static void Unsubscribe<T>(Subscriber callback, SystemHubBase sourceSystemHub, bool suppressLog = false) where T : EventBase
    {
        string type = typeof(T).ToString();
        int sourceInstanceID = sourceSystemHub.GetInstanceID();

        LogEventManagerMethodCall(suppressLog, sourceSystemHub, type);

        if(EventInstanceStorage.ContainsKey(type))
        {
            Dictionary<int, object> eventInstancesForSources = EventInstanceStorage[type];
            if(eventInstancesForSources.ContainsKey(sourceInstanceID))
            {

                if(sourceSystemHub != null)
                    Log("[EventManager] The instance of " + type + " exists. Unsubscribing for source ID: " + sourceInstanceID + " (" + sourceSystemHub.name + ")", suppressLog);

                T eventForThisSource = (T)eventInstancesForSources[sourceInstanceID];

                // Removing a callback that was never added leaves the delegate unchanged.
                eventForThisSource.Unsubscribe(callback);
            }
        }
        else
        {
            Log("[EventManager] The instance of " + type + " doesn't exist for any source! Nothing to unsubscribe.", suppressLog, true);
            return;
        }

    }

    /// <summary>
    /// Delivers the context only to callbacks subscribed under this exact type and hub; otherwise
    /// the context is dropped with at most a log line.
    /// </summary>
    public static void Notify<T>(EventContextBase context, SystemHubBase sourceSystemHub, bool suppressLog = false) where T : EventBase
    {
        string type = typeof(T).ToString();
        int sourceInstanceID = sourceSystemHub.GetInstanceID();

        LogEventManagerMethodCall(suppressLog, sourceSystemHub, type);

        if(EventInstanceStorage.ContainsKey(type))
        {
            Dictionary<int, object> eventInstancesForSources = EventInstanceStorage[type];
            if(eventInstancesForSources.ContainsKey(sourceInstanceID))
            {
                Log("[EventManager] Notifying subscribers of " + type + " for source ID: " + sourceInstanceID + " (" + sourceSystemHub.name + ")", suppressLog);
                T instanceForSource = (T)eventInstancesForSources[sourceInstanceID];

                // Callbacks run inside this call in subscription order, so anything they write
                // into the context is readable by the caller once Notify returns.
                instanceForSource.Notify(context);
            }
            else
            {
                Log("[EventManager] Subscribers for " + type + " exist, but not for source ID: " + sourceInstanceID + " (" + sourceSystemHub.name + "). No one to notify.", suppressLog);
            }
        }
        else
        {
            Log("[EventManager] There are no subscribers for " + type + " at all! No one to notify.", suppressLog);
            return;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Prints only when Logging is on and suppressLog is false; warning picks Debug.LogWarning over
    /// Debug.Log.
    /// </summary>
    private static void Log(object stuffToLog, bool suppressLog = false, bool warning = false)
    {
        if(!Logging)
            return;

        if(suppressLog)
            return;

        if(warning)
        {
            Debug.LogWarning(stuffToLog);
        }
        else
        {
            Debug.Log(stuffToLog);
        }
    }

    /// <summary>
    /// Frame 1 is the EventManager method that called this helper; eventCallerStackFrameIndex
    /// selects a deeper frame, reported as that method's caller.
    /// </summary>
    private static void LogEventManagerMethodCall(bool suppressLog, SystemHubBase sourceSystemHub, string eventClassType = "", int eventCallerStackFrameIndex = 3)
    {
        if(!Logging)
            return;

        if(suppressLog)
            return;

        StackFrame eventManagerStackFrame = new StackFrame(1);
        StackFrame eventCallerStackFrame = new StackFrame(eventCallerStackFrameIndex);

        // Unity's null comparison also treats a destroyed hub as null, so it logs as ID 0 with a
        // placeholder name.
        int sourceSystemID = sourceSystemHub != null ? sourceSystemHub.GetInstanceID() : 0;
        string systemName = sourceSystemHub != null ? sourceSystemHub.name : "Missing! Already deleted?";

        Debug.Log("[EventManager] " + eventManagerStackFrame.GetMethod().Name + "() called by " + eventCallerStackFrame.GetMethod().DeclaringType + "::" + eventCallerStackFrame.GetMethod().Name + "() : " + eventClassType + " with source ID: " + sourceSystemID + " (" + systemName + ")");
    }

    #endregion

}
