/*
 * Runs a timed dynamite collection: entering a child area starts a countdown, picking every tagged
 * item before it runs out completes the objective, and running out plays explosion effects and
 * sends a killer-touch event for the player. Entering a respawn point snapshots the timer, the
 * remaining count and the dynamite picked since then, so a non-checkpoint respawn rolls back to
 * that snapshot. A checkpoint respawn resets everything unless a checkpoint was taken after the
 * countdown began. HoldFuse freezes the timer after a small death until the next area event or
 * respawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class DynamiteRetrievalSystemHub : PlantRetrievalSystemHub
{
    public float TimeToDifuse;
    [ReadOnly]
    public bool Respawn = true;
    [ReadOnly]
    public float Timer;
    [ReadOnly]
    public float LastRespawnPointTime;
    [ReadOnly]
    public RespawnPointSystemHub LastRespawnPoint;
    [ReadOnly]
    public int OriginalCount;
    public bool Triggered;
    public bool HoldFuse;

    public List<SkeletonAnimation> ExplosionEffects;
    public string AnimationName;

    /// <summary>
    /// Handle of the running CountDown, kept so that pickup completion and checkpoint respawns can
    /// stop it.
    /// </summary>
    private Coroutine TimerCoroutine;

    private bool Pause;
    private int LastRespawnPointCount;
    /// <summary>
    /// Serialization tags of dynamite picked since the last respawn point, re-sent to children as
    /// plucked on a rollback.
    /// </summary>
    private List<string> DynamitesSinceRespawnPoint;

    public override void Start()
    {
        base.Start();
        OriginalCount = ItemCount;
        LastRespawnPointCount = OriginalCount;
        DynamitesSinceRespawnPoint = new List<string>();
    }

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);
        Subscribe<PlayerEntersRespawnPointEvent>(OnRespawnPointEnter);
        // RespawnStartsEvent forwarding is turned off in both directions, so OnRespawnStart alone
        // decides whether children receive it.
        StopForwardingEventToChildren<RespawnStartsEvent>();
        StopForwardingEvent<RespawnStartsEvent>(this);
        Subscribe<RespawnStartsEvent>(OnRespawnStart);
        Subscribe<LoadLevelEvent>(OnLoadLevel);
        Subscribe<PlayerDiesEvent>(OnPlayerDies);
    }

    private void OnPlayerDies(EventContextBase context)
    {
        PlayerDiesEventContext playerDiesEventContext = context as PlayerDiesEventContext;
        if(playerDiesEventContext.SmallDeath)
        {
            HoldFuse = true;
        }
    }

    private void OnLoadLevel(EventContextBase context)
    {
        Notify<TimerStopEvent>(new EventContextBase(this));        
    }

    protected override void OnCheckpointTaken(EventContextBase context)
    {
        base.OnCheckpointTaken(context);

        // Once the countdown has begun, a checkpoint stops later checkpoint respawns from
        // resetting the puzzle.
        if(Triggered)
        {
            Respawn = false;
        }
    }

    private void OnRespawnPointEnter(EventContextBase context)
    {
        PlayerEntersRespawnPointContext respawnPointContext = context as PlayerEntersRespawnPointContext;
        LastRespawnPointTime = Timer;
        LastRespawnPoint = respawnPointContext.CurrentlyActiveRespawnPoint;
        LastRespawnPointCount = ItemCount;
        DynamitesSinceRespawnPoint.Clear();
    }

    private void OnRespawnStart(EventContextBase context)
    {
        RespawnEventContext respawnEventContext = context as RespawnEventContext;
        // Non-checkpoint respawn: restore the respawn-point snapshot and make CountDown wait three
        // seconds before ticking again.
        if(!respawnEventContext.CheckpointRespawn)
        {
            if(Triggered)
            {
                Pause = true;                
                Timer = LastRespawnPointTime;                
                ItemCount = LastRespawnPointCount;
                for (int i = 0; i < DynamitesSinceRespawnPoint.Count; i++)
                {
                    NotifyChildren<PlantPluckedEvent>(new TagEventContext(this, DynamitesSinceRespawnPoint[i]));
                }
                DynamitesSinceRespawnPoint.Clear();                
            }            
        }
        else if(respawnEventContext.CheckpointRespawn)
        {
            Debug.Log("Check respawn");
            if (TimerCoroutine != null)
            {
                StopCoroutine(TimerCoroutine);
            }
            // Respawn is only false after a checkpoint taken mid-countdown; otherwise the counts,
            // the trigger and the effects reset, and children get the respawn event.
            if (Respawn)
            {
                DynamitesSinceRespawnPoint.Clear();
                Triggered = false;
                ItemCount = OriginalCount;
                LastRespawnPointCount = OriginalCount;
                NotifyChildren<RespawnStartsEvent>(context);
                for (int i = 0; i < ExplosionEffects.Count; i++)
                {
                    ExplosionEffects[i].gameObject.SetActive(false);
                }
            }                       
        }
        HoldFuse = false;
    }

    protected override void OnItemPickedUp(EventContextBase context)
    {
        ItemEventContext itemEventContext = context as ItemEventContext;
        // Tags compare case-insensitively. When the count reaches zero, the objective completes,
        // the countdown stops, and the timer display is stopped two seconds later.
        if (string.Compare(itemEventContext.ItemTag, ItemTagToPick, true) == 0)
        {
            ItemCount--;
            PlantInteractionState plantState = itemEventContext.Source as PlantInteractionState;
            if(plantState != null)
            {
                DynamitesSinceRespawnPoint.Add(plantState.SerializationTag);
            }
            if (ItemCount <= 0)
            {
                NotifyChildren<ObjectiveCompleteEvent>(new EventContextBase(this));
                StopCoroutine(TimerCoroutine);
                StartCoroutine(DelayTimerDisable());
            }
        }
    }

    private void OnAreaEnter(EventContextBase context)
    {
        AreaEventContext areaEventContext = context as AreaEventContext;
        // Any area event clears HoldFuse, whether entry or exit; only the first entry starts the
        // countdown.
        HoldFuse = false;
        if (areaEventContext.IsEntering && Triggered == false)
        {            
            Triggered = true;
            TimerCoroutine = StartCoroutine(CountDown());            
        }
    }
    
    public IEnumerator CountDown()
    {
        Timer = TimeToDifuse;        
        Notify<TimerStartEvent>(new TimerUpdateEventContext(this, Timer, TimeToDifuse));
        // Advances one frame per step. For example, with TimeToDifuse 30 the timer drops by each
        // frame's delta unless HoldFuse is set, reported values are clamped at 0, and the loop
        // ends once Timer falls below 0.
        while (Timer >= 0)
        {            
            if(Pause)
            {
                Pause = false;
                yield return Timeline.WaitForSeconds(3);
            }
            yield return null; 
            if(HoldFuse == false)
            {
                Timer -= Timeline.deltaTime;
            }           
            Notify<TimerUpdateEvent>(new TimerUpdateEventContext(this, Timer > 0 ? Timer : 0, TimeToDifuse));
        }
        Notify<TimerStopEvent>(new EventContextBase(this));
        StartCoroutine(StartMayham());
    }

    public IEnumerator StartMayham()
    {
        List<SkeletonAnimation> EffectsCopy = new List<SkeletonAnimation>();
        EffectsCopy.AddRange(ExplosionEffects);
        // With four effects, three start looping in random order 0.2 seconds apart, and the last
        // is moved to the player and played once; with none, only the notifications run.
        while (EffectsCopy.Count > 1)
        {
            int randomIndex = Random.Range(0, EffectsCopy.Count);
            EffectsCopy[randomIndex].gameObject.SetActive(true);
            EffectsCopy[randomIndex].AnimationState.SetAnimation(0, AnimationName, true);
            EffectsCopy.RemoveAt(randomIndex);
            yield return Timeline.WaitForSeconds(0.2f);
        }
        if(EffectsCopy.Count > 0)
        {
            EffectsCopy[0].transform.position = GameControl.Instance.Player.transform.position;
            EffectsCopy[0].gameObject.SetActive(true);
            EffectsCopy[0].AnimationState.SetAnimation(0, AnimationName, false);
        }
        // The next respawn is requested at the checkpoint before the killer-touch event is sent.
        Notify<NextRespawnOnCheckpointEvent>(new EventContextBase(this));
        Notify<ObjectTouchesKillerEvent>(new ObjectTouchesKillerContext(this, GameControl.Instance.Player, false, true));
    }

    public IEnumerator DelayTimerDisable()
    {
        yield return Timeline.WaitForSeconds(2);
        Notify<TimerStopEvent>(new EventContextBase(this));
    }
}
