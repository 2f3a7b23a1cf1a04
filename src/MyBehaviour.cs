/*
 * Base component that game scripts derive from in place of MonoBehaviour. It adds update hooks
 * that pause with the game, event subscriptions routed through a system hub, repeating coroutines
 * and prefixed logging. Update and FixedUpdate forward to PausableUpdate and PausableFixedUpdate
 * only while a TimeControl instance exists and reports the game unpaused. Update also tracks
 * whether this object's Chronos Timeline time scale changed since the previous frame.
 * Subscriptions are recorded per event type and source hub in a dictionary mirrored into
 * EventManager, made from SubscribeForEvents during Start and removed together in OnDestroy.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Chronos;
using UnityEngine;

/// <summary>
/// Custom behaviour class: should be used instead of Unity MonoBehaviour class for all game objects.
/// </summary>
public class MyBehaviour : MonoBehaviour
{
    #region Public fields

    /// <summary>
    /// Gates only Log; LogWarning and LogError print regardless of this flag.
    /// </summary>
    [Tooltip("Turn this on to see Log outputs for this component in console.")]
    public bool EnableLogging;

    /// <summary>
    /// Set to true by the base SubscribeForEvents, which Start calls; an override that skips the
    /// base call leaves it false.
    /// </summary>
    [HideInInspector]
    public bool SubscribtionComplete;

    [HideInInspector]
    public bool IsSystemHub;

    /// <summary>
    /// Shared by every instance. This class only ever assigns true: when a behaviour first creates
    /// its subscription map, and when a behaviour that has a map is destroyed.
    /// </summary>
    public static bool NumberOfEventNodesChanged = false;

    #endregion

    #region Private fields

    /// <summary>
    /// Cache behind the Timeline property; stays null while no Timeline component is found.
    /// </summary>
    private Timeline timeline;

    #endregion

    #region Protected fields

    protected SystemHubBase ParentSystemHubObject;
    /// <summary>
    /// Maps event type, then source hub, to the callback registered for that pair, so there is at
    /// most one callback per type and source. Created on the first AddSubscription.
    /// </summary>
    protected Dictionary<Type, Dictionary<SystemHubBase, EventManager.Subscriber>> Subscriptions;
    /// <summary>
    /// Recomputed at the start of every base Update, so it is true for exactly one frame per change
    /// of time scale.
    /// </summary>
    protected bool TimescaleChanged;
    /// <summary>
    /// Handles of repeats started with disableOnDisable set; OnDisable stops and removes each of
    /// them.
    /// </summary>
    protected List<IEnumerator> CurrentlyRunningRepeats;

    #endregion

    #region Private fields for internal use

    /// <summary>
    /// Starts at 1 so that an object without a Timeline, or with one at scale 1, reports no change
    /// on its first Update.
    /// </summary>
    private float TimescaleFromPreviousUpdate = 1f;

    #endregion


    #region Properties

    public Dictionary<Type, Dictionary<SystemHubBase, EventManager.Subscriber>> ReadOnlySubscriptions => Subscriptions;

    /// <summary>
    /// Resolves the hub lazily. When the lookup finds nothing the field stays null, so every later
    /// access repeats the search and its error log.
    /// </summary>
    public virtual SystemHubBase ParentSystemHub
    {
        get
        {
            if (ParentSystemHubObject == null)
            {
                CacheSystemHub();
            }
            return ParentSystemHubObject;
        }
    }

    /// <summary>
    /// The GetComponent result is cached once found; while none exists, each access queries again.
    /// </summary>
    public Timeline Timeline
    {
        get
        {
            if (timeline == null)
            {
                timeline = GetComponent<Timeline>();
            }
            return timeline;
        }
    }

    #endregion

    #region Methods

    #region Lifecycle

    public virtual void Awake()
    {
    }

    /// <summary>
    /// Subscriptions are made here, so an override of Start must call base.Start for
    /// SubscribeForEvents to run.
    /// </summary>
    public virtual void Start()
    {
        SubscribeForEvents();
    }

    public virtual void OnEnable()
    {

    }

    public virtual void Update()
    {
        // The time-scale check runs before the TimeControl and pause checks, so TimescaleChanged
        // stays current even while paused. Example: a scale going from 1 to 0.5 sets it true and
        // stores 0.5; the next frame at 0.5 sets it false.
        if (Mathf.Approximately(GetCurrentTimescale(), TimescaleFromPreviousUpdate))
        {
            TimescaleChanged = false;
        }
        else
        {            
            TimescaleFromPreviousUpdate = GetCurrentTimescale();
            TimescaleChanged = true;
        }
        // Without a TimeControl instance the pausable hooks never run.
        if (TimeControl.Instance == null)
        {
            return;
        }
        if (!TimeControl.Instance.GamePaused)
        {
            PausableUpdate();
        }
    }

    public virtual void FixedUpdate()
    {
        if (TimeControl.Instance == null)
        {
            return;
        }
        if (!TimeControl.Instance.GamePaused)
        {
            PausableFixedUpdate();
        }
    }

    public virtual void OnDisable()
    {
        if (CurrentlyRunningRepeats != null && CurrentlyRunningRepeats.Count > 0)
        {
            Log($"Disabling {CurrentlyRunningRepeats.Count} Repeats");
            // Iterates backwards because CancelRepeat removes each entry from this list.
            for (int i = CurrentlyRunningRepeats.Count - 1; i >= 0; i--)
            {
                CancelRepeat(CurrentlyRunningRepeats[i]);
            }
        }
    }

    public virtual void OnDestroy()
    {
        UnsubscribeFromEvents();
        // UnsubscribeFromEvents clears Subscriptions but does not null it, so the flag is raised
        // for any behaviour that ever subscribed, even if nothing remained.
        if (Subscriptions != null)
        {
            NumberOfEventNodesChanged = true;
        }
    }

    public virtual void PausableUpdate()
    {

    }

    public virtual void PausableFixedUpdate()
    {

    }

    #endregion

    #region Events

    /// <summary>
    /// Overrides place their Subscribe calls here and call the base to set the completion flag.
    /// </summary>
    protected virtual void SubscribeForEvents()
    {
        SubscribtionComplete = true;
    }

    protected virtual void UnsubscribeFromEvents()
    {
        if(Subscriptions == null)
        {
            return;
        }
        // The event type is only known as a Type here. The generic EventManager.Unsubscribe is
        // therefore closed over it by reflection and invoked statically with the callback, the
        // source hub and suppressLog set to false.
        foreach(KeyValuePair<Type, Dictionary<SystemHubBase, EventManager.Subscriber>> subscriptions in Subscriptions)
        {
            foreach (KeyValuePair<SystemHubBase, EventManager.Subscriber> pair in subscriptions.Value)
            {
                typeof(EventManager).GetMethod("Unsubscribe").MakeGenericMethod(subscriptions.Key).Invoke(null, new object[] {pair.Value, pair.Key, false});
            }
        }
        // Cleared after the loops, since changing the dictionary during enumeration would throw.
        Subscriptions.Clear();
    }

    #endregion

    #region SystemHub

    protected virtual void CacheSystemHub()
    {
        // GetComponentInParent checks this GameObject before its ancestors, so the nearest hub
        // wins; the tagged master hub is only the fallback.
        ParentSystemHubObject = GetComponentInParent<SystemHubBase>();
        if(ParentSystemHubObject == null)
        {
            var masterSystemHub = GameObject.FindGameObjectWithTag("MasterSystemHub");
            // Both failure paths log the same error and leave the field null.
            if(masterSystemHub == null)
            {
                Debug.LogError("MasterSystemHub not found! Please create a System Hub object with this tag.");
            }
            else
            {
                ParentSystemHubObject = masterSystemHub.GetComponent<SystemHubBase>();
                if (ParentSystemHubObject == null)
                {
                    Debug.LogError("MasterSystemHub not found! Please create a System Hub object with this tag.");
                }
            }
        }
    }

    public virtual void Notify<T>(EventContextBase context, bool suppressLog = false) where T : EventBase
    {
        // Reading ParentSystemHub may trigger the hub lookup.
        EventManager.Notify<T>(context, ParentSystemHub, suppressLog);
    }

    /// <summary>
    /// No payload: a plain context from this.
    /// </summary>
    public void Notify<T>() where T : EventBase
    {
        Notify<T>(new EventContextBase(this));
    }

    protected virtual void Subscribe<T>(EventManager.Subscriber callback, bool suppressLog = false) where T : EventBase
    {
        // Events are taken from the parent hub; AddSubscription itself accepts any other source.
        AddSubscription<T>(callback, ParentSystemHub, suppressLog);
    }

    protected void AddSubscription<T>(EventManager.Subscriber callback, SystemHubBase eventSource, bool suppressLog) where T : EventBase
    {
        // The map is created on the first subscription, and the shared change flag is raised only
        // at that moment.
        if(Subscriptions == null)
        {
            Subscriptions = new Dictionary<Type, Dictionary<SystemHubBase, EventManager.Subscriber>>();
            MyBehaviour.NumberOfEventNodesChanged = true;
        }
        Dictionary<SystemHubBase, EventManager.Subscriber> newSubscription;
        if (Subscriptions.ContainsKey(typeof(T)))
        {
            newSubscription = Subscriptions[typeof(T)];
            // A second callback for the same type and source is rejected with an error and is not
            // passed to EventManager.
            if (newSubscription.ContainsKey(eventSource))
            {
                Debug.LogError(name + ": already subscribed for event of type " + typeof(T) + " from source " + ParentSystemHub.GetInstanceID() + " (" + ParentSystemHub.name + ")");
                return;
            }
        }
        else
        {
            newSubscription = new Dictionary<SystemHubBase, EventManager.Subscriber>();
            Subscriptions[typeof(T)] = newSubscription;
        }
        // The local record is written before EventManager is told, keeping the map in step with
        // what UnsubscribeFromEvents later removes.
        newSubscription.Add(eventSource, callback);
        EventManager.Subscribe<T>(callback, eventSource, suppressLog);
    }

    protected void RemoveSubscription<T>(EventManager.Subscriber callback, SystemHubBase eventSource, bool suppressLog) where T : EventBase
    {
        if (Subscriptions != null && Subscriptions.ContainsKey(typeof(T)))
        {
            var existingSubscription = Subscriptions[typeof(T)];
            // Removal requires the very callback stored for that source, compared by delegate
            // equality. An emptied inner map stays in place.
            if (existingSubscription.ContainsKey(eventSource) && existingSubscription[eventSource] == callback)
            {
                existingSubscription.Remove(eventSource);
                EventManager.Unsubscribe<T>(callback, eventSource, suppressLog);
            }
            else
            {
                Debug.LogWarning(name + " trying to unsubscribe callback which is not subscribed for event type " + typeof(T) + " from source " + ParentSystemHub.GetInstanceID() + " (" + ParentSystemHub.name + ")");
            }
        }
        else
        {
            Debug.Log(name + " (" + GetInstanceID() + ") has no subscriptions, nothing to unsubscribe");
        }
    }

    protected void Unsubscribe<T>(EventManager.Subscriber callback, bool suppressLog = false) where T : EventBase
    {
        // Checks the cached field rather than the property, so a behaviour whose hub was never
        // resolved does nothing and triggers no lookup.
        if (ParentSystemHubObject != null)
        {
            RemoveSubscription<T>(callback, ParentSystemHub, suppressLog);
        }
    }

    protected bool IsSubscribedToEvent<T>(SystemHubBase eventSource = null) where T : EventBase
    {
        var theEventSource = eventSource;
        // A null source means the parent hub. Only the local map is consulted, not EventManager.
        if (eventSource == null)
        {
            theEventSource = ParentSystemHub;
        }
        if (Subscriptions != null && Subscriptions.ContainsKey(typeof(T)))
        {
            var existingSubscription = Subscriptions[typeof(T)];
            if (existingSubscription.ContainsKey(theEventSource))
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Utility

    private float GetCurrentTimescale()
    {
        // Without a Timeline the scale counts as 1.
        if(null != Timeline)
        {
            return Timeline.timeScale;
        }
        else
        {
            return 1.0f;
        }       
    }

    public delegate void RepeatedMethod();
    /// <summary>
    /// Schedules method's execution. Use CancelRepeat to stop.
    /// </summary>
    /// <param name="repeatedMethod">Method which will be executed</param>
    /// <param name="repeatSeconds">Time period between execution</param>
    /// <param name="delaySeconds">Delay before actually starting</param>
    /// <param name="disableOnDisable">Should repeat be disabled on object's disable</param>
    protected IEnumerator Repeat(RepeatedMethod repeatedMethod, float repeatSeconds, float delaySeconds = 0f, bool disableOnDisable = true)
    {
        Log("Starting new Repeat, period: " + repeatSeconds + ", delay: " + delaySeconds + ", disableOnDisable: " + disableOnDisable);
        // The coroutine starts at once; the returned enumerator is the handle CancelRepeat needs.
        var repeater = Repeater(repeatedMethod, repeatSeconds, delaySeconds);
        StartCoroutine(repeater);
        if (disableOnDisable)
        {
            // Only repeats with disableOnDisable set are tracked; OnDisable does not stop the
            // others.
            if (CurrentlyRunningRepeats == null)
            {
                CurrentlyRunningRepeats = new List<IEnumerator>();
                CurrentlyRunningRepeats.Add(repeater);
            }
            else if (!CurrentlyRunningRepeats.Contains(repeater))
            {
                CurrentlyRunningRepeats.Add(repeater);
            }
        }
        return repeater;
    }

    private IEnumerator Repeater(RepeatedMethod repeatedMethod, float repeatSeconds, float delaySeconds = 0f)
    {
        // The first call comes after delaySeconds, then one every repeatSeconds until stopped.
        // WaitForSeconds counts Unity's scaled time, not this object's Timeline.
        yield return new WaitForSeconds(delaySeconds);
        while (true)
        {
            repeatedMethod();
            yield return new WaitForSeconds(repeatSeconds);
        }
    }

    protected void CancelRepeat(IEnumerator coroutine)
    {
        Log("Cancelling Repeat");
        // Calls this class's own StopCoroutine, which ignores a null handle.
        StopCoroutine(coroutine);
        if (CurrentlyRunningRepeats != null && CurrentlyRunningRepeats.Contains(coroutine))
        {
            CurrentlyRunningRepeats.Remove(coroutine);
        }
    }

    protected void Log(object message)
    {
        if (EnableLogging)
        {
            // Output looks like "[name instanceID] message".
            Debug.Log("[" + name + " " + GetInstanceID() + "] " + message);
        }
    }

    protected void LogWarning(object message)
    {
        Debug.LogWarning("[" + name + " " + GetInstanceID() + "] " + message);
    }

    protected void LogError(object message)
    {
        Debug.LogError("[" + name + " " + GetInstanceID() + "] " + message);
    }

    /// <summary>
    /// Hides MonoBehaviour.StopCoroutine(IEnumerator) so that a null handle is ignored instead of
    /// passed on.
    /// </summary>
    protected void StopCoroutine(IEnumerator routine)
    {
        if (routine != null)
        {
            base.StopCoroutine(routine);
        }
    }

    #endregion

    #endregion

}
