/*
 * Cycles a plant between resting and spitting according to TimeTable, driving Spine animations and
 * a growing damage collider. FollowTimeTable walks the entries in order and wraps around. An On
 * entry calls SetSpew and an Off entry calls SetResting; it then waits while Transitioning holds,
 * and for the entry's Time in fixed steps. The Spine Complete callback moves each transition
 * animation to its idle and starts the next phase, so the cycle depends on that callback being
 * attached. Disabling stops all coroutines, and re-enabling after Start restarts from the first
 * entry in the Resting state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class SpittingPlantSystemHub : SystemHubBase
{
    /// <summary>
    /// Seconds spent in the current entry, counted in fixed steps after its transition ends.
    /// </summary>
    [ReadOnly]
    public float time;
    public enum PlantStates { Resting, AnticipateTransition, AnticipateIdle, SpewTransition,SpewIdle, SpewRestingTransition }
    public List<RotatingPlatformSystemHub.TimeEntry> TimeTable;
    public SkeletonAnimation AnimationObject;
    /// <summary>
    /// Set by SetSpew and SetResting. It is cleared by EnableSpittingProjectile once spitting
    /// starts, and by ShapeColliderOnSpit once the collider has shrunk, so FollowTimeTable starts
    /// timing an entry only after those points.
    /// </summary>
    bool Transitioning;
    int CurrentEntry;
    public float AnticipateDuration = 2;
    public int Damage = 1;
    public float AreaSize = 10;
    public float ParticleLifeTime = 5;
    bool Spitting;
    Coroutine SpitCoroutine;
    public bool BehaviourEnabled = true;
    public string RestingIdleAnim;
    public string AnticipateTransitionAnim;
    public string AnticipateIdleAnim;
    public string SpewTransitionAnim;
    public string SpewIdleAnim;
    public string SpewRestingTransitionAnim;
    public ParticleSystem SpitEffect;
    public PlantStates PlantState;
    public BoxCollider2D DamageCollider;
    bool EventsListener;
    bool Initialized;
    public override void Start()
    {
        base.Start();
        PlantState = PlantStates.Resting;
        CurrentEntry = 0;
        // AnimationState can still be null on the first frame. FollowTimeTable waits for it and
        // subscribes then, and EventsListener keeps it from being added twice.
        if (AnimationObject.AnimationState != null && !EventsListener)
        {
            AnimationObject.AnimationState.Complete += AnimationCompleteCallback;
            EventsListener = true;
        }
        var m = SpitEffect.emission;
        m.enabled = false;
        StartCoroutine(FollowTimeTable());
        Initialized = true;
    }
    void AnimationCompleteCallback(Spine.TrackEntry trackEntry)
    {
        // Transition states move on to their idle. Resting and the two idle states change nothing,
        // so completions of the looping idles are ignored.
        switch (PlantState)
        {
            case PlantStates.Resting:
                break; 
            case PlantStates.AnticipateTransition:
                PlantState = PlantStates.AnticipateIdle;
                // Each branch falls back to the waiting SetAnimation coroutine while the Spine
                // state does not exist yet.
                if (AnimationObject.AnimationState == null)
                    StartCoroutine(SetAnimation(AnticipateIdleAnim, true));
                else AnimationObject.AnimationState.SetAnimation(0, AnticipateIdleAnim, true);
                StartCoroutine(AnticipationPhase());
                break;
            case PlantStates.SpewTransition:
                PlantState = PlantStates.SpewIdle;
                if (AnimationObject.AnimationState == null)
                    StartCoroutine(SetAnimation(SpewIdleAnim, true));
                else AnimationObject.AnimationState.SetAnimation(0, SpewIdleAnim, true);
                EnableSpittingProjectile();
                break;
            case PlantStates.SpewRestingTransition:
                PlantState = PlantStates.Resting;
                if (AnimationObject.AnimationState == null)
                    StartCoroutine(SetAnimation(RestingIdleAnim, true));
                else AnimationObject.AnimationState.SetAnimation(0, RestingIdleAnim, true);
                break;
        }
    }
    /// <summary>
    /// Stopping all coroutines also ends ShapeColliderOnSpit, so Transitioning is cleared here
    /// instead.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();
        Transitioning = false;
    }
    public override void OnEnable()
    {
        base.OnEnable();
        // The first OnEnable runs before Start, so this reset applies only to later re-enables;
        // Start does the first setup.
        if (Initialized)
        {
            DamageCollider.gameObject.SetActive(false);
            PlantState = PlantStates.Resting;
            CurrentEntry = 0;
            var m = SpitEffect.emission;
            m.enabled = false;
            StartCoroutine(FollowTimeTable());
            if (!EventsListener && AnimationObject.AnimationState != null)
            {
                AnimationObject.AnimationState.Complete += AnimationCompleteCallback;
                EventsListener = true;
            }
        }
    }
    public void EnableSpittingProjectile()
    {
        var m = SpitEffect.emission;
        m.enabled = true;
        Transitioning = false;
        Spitting = true;
        SpitCoroutine = StartCoroutine(ShapeColliderOnSpit());
    }

    public void SetSpew()
    {
        PlantState = PlantStates.AnticipateTransition;
        Transitioning = true;
        if (AnimationObject.AnimationState == null)
            StartCoroutine(SetAnimation(AnticipateTransitionAnim, false));
        else AnimationObject.AnimationState.SetAnimation(0, AnticipateTransitionAnim, false);
    }
    public void SetResting()
    {
        // When the plant is already resting, Transitioning is left false and no animation is
        // replayed, so an Off entry after another Off entry starts timing at once.
        if (PlantState == PlantStates.Resting)
            return;
        PlantState = PlantStates.SpewRestingTransition;
        var m = SpitEffect.emission;
        m.enabled = false;
        Transitioning = true;
        Spitting = false;
        if (AnimationObject.AnimationState == null)
            StartCoroutine(SetAnimation(SpewRestingTransitionAnim, false));
        else AnimationObject.AnimationState.SetAnimation(0, SpewRestingTransitionAnim, false);
    }
    public IEnumerator SetAnimation(string name, bool loop)
    {
        while (AnimationObject.AnimationState == null)
            yield return null;
        AnimationObject.AnimationState.SetAnimation(0, name, loop);
    }
    public IEnumerator AnticipationPhase()
    {
        // The spew transition loops, so its first Complete event moves the plant to SpewIdle and
        // starts spitting.
        yield return Timeline.WaitForSeconds(AnticipateDuration);
        PlantState = PlantStates.SpewTransition;
        if (AnimationObject.AnimationState == null)
            StartCoroutine(SetAnimation(SpewTransitionAnim, true));
        else AnimationObject.AnimationState.SetAnimation(0, SpewTransitionAnim, true);
    }
    public IEnumerator FollowTimeTable()
    {
        while (AnimationObject.AnimationState == null)
            yield return null;
        if (!EventsListener)
        {
            AnimationObject.AnimationState.Complete += AnimationCompleteCallback;
            EventsListener = true;
        }
        while (BehaviourEnabled)
        {
            // Entry Time is in seconds. An On entry of 3 gives 3 seconds of spitting after the
            // spew transition; an Off entry of 3 gives 3 seconds of rest after the collider has
            // shrunk.
            RotatingPlatformSystemHub.TimeEntry entry = TimeTable[CurrentEntry];
            if (entry.On)
            {
                SetSpew();
                while(Transitioning)
                yield return new WaitForFixedUpdate();
                time = 0;
                while (time < entry.Time)
                {
                    yield return new WaitForFixedUpdate();
                    time += Timeline.fixedDeltaTime;
                }
            }
            else
            {
                SetResting();
                while (Transitioning)
                    yield return new WaitForFixedUpdate();
                time = 0;
                while (time < entry.Time)
                {
                    yield return new WaitForFixedUpdate();
                    time += Timeline.fixedDeltaTime;
                }
            }
            // Wraps to the first entry after the last, so with three entries the order is 0, 1, 2,
            // 0.
            CurrentEntry = ((CurrentEntry + 1) >= TimeTable.Count) ? 0 : CurrentEntry + 1;
        }
    }
    public IEnumerator ShapeColliderOnSpit()
    {
        DamageCollider.gameObject.SetActive(true);
        DamageCollider.size = Vector2.zero;
        DamageCollider.offset = Vector2.zero;
        // Growth rate in units per second, so the collider reaches AreaSize in ParticleLifeTime
        // seconds. AreaSize 10 and ParticleLifeTime 5 give 2 units per second.
        float delta = AreaSize / ParticleLifeTime;
        while(DamageCollider.size.y < AreaSize)
        {
            DamageCollider.size = new Vector2(1, DamageCollider.size.y + delta * Timeline.fixedDeltaTime);
            // An offset of half the height keeps the bottom edge at the local origin while the
            // collider grows upward.
            DamageCollider.offset = new Vector2(0,DamageCollider.size.y / 2);
            yield return new WaitForFixedUpdate();
        }
        // Holds full size until SetResting clears Spitting.
        while (Spitting)
            yield return new WaitForFixedUpdate();
        while (DamageCollider.size.y>0.5f)
        {
            DamageCollider.size = new Vector2(1, DamageCollider.size.y - delta * Timeline.fixedDeltaTime);
            // An offset of AreaSize minus half the height keeps the top edge at AreaSize, so the
            // collider shrinks from the bottom until 0.5 units remain.
            DamageCollider.offset = new Vector2(0, AreaSize - DamageCollider.size.y/2);
            yield return new WaitForFixedUpdate();
        }
        Transitioning = false;
        DamageCollider.gameObject.SetActive(false);
    }
}
