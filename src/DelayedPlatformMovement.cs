/*
 * Sinks a platform after a player stands in its area and raises it again after they leave.
 * Entering starts a fixed-step timer that sends StartMoverEvent once SubmergeDelay is reached.
 * Leaving waits EmergeDelay, clears the timer and sends StopMoverEvent. Each area event stops both
 * coroutines before starting its own, so only one runs at a time, and respawn stops both and
 * clears the timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedPlatformMovement : MyBehaviour {
    public float SubmergeDelay = 1;
    public float EmergeDelay = 5;
    /// <summary>
    /// Seconds of player presence, kept across exits until DelayEmerge finishes. With SubmergeDelay
    /// 1, leaving at 0.6 and returning within EmergeDelay resumes from 0.6. Returning after it has
    /// passed 1 sends StartMoverEvent at once, because the loop never runs.
    /// </summary>
    float Timer;
    Coroutine DownCoroutine;
    Coroutine UpCoroutine;
    public override void Start()
    {
        base.Start();
        Timer = 0;
    }
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ObjectEntersOrExitsAreaEvent>(OnAreaEnterExit);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }
    void OnRespawn(EventContextBase context)
    {
        if (UpCoroutine != null)
            StopCoroutine(UpCoroutine);
        if (DownCoroutine != null)
            StopCoroutine(DownCoroutine);
        Timer = 0;
    }
    void OnAreaEnterExit(EventContextBase context)
    {
        AreaEventContext areaContext = context as AreaEventContext;
        // string.Compare returns 0 only for an exact match, so every collider not tagged Player is
        // ignored.
        if (string.Compare(areaContext.ObjectCollider.gameObject.tag, "Player") != 0)
            return;
        if (areaContext.IsEntering)
            OnAreaEnter();
        else OnAreaExit();
    }
    public void OnAreaEnter()
    {
        if (UpCoroutine != null)
            StopCoroutine(UpCoroutine);
        if (DownCoroutine != null)
            StopCoroutine(DownCoroutine);
        DownCoroutine = StartCoroutine(DelayMovement());
    }
    public void OnAreaExit()
    {
        if (UpCoroutine != null)
            StopCoroutine(UpCoroutine);
        if (DownCoroutine != null)
            StopCoroutine(DownCoroutine);
        UpCoroutine = StartCoroutine(DelayEmerge());
    }
    public IEnumerator DelayMovement()
    {
        while (Timer < SubmergeDelay)
        {
            yield return new WaitForFixedUpdate();
            Timer += Timeline.fixedDeltaTime;
        }
        Notify<StartMoverEvent>(new EventContextBase(this));
    }
    public IEnumerator DelayEmerge()
    {
        yield return Timeline.WaitForSeconds(EmergeDelay);
        Timer = 0;
        Notify<StopMoverEvent>(new EventContextBase(this));
    }
}
