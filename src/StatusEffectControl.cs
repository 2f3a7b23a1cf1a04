/*
 * Keeps an enemy's turn-based status effects (stun, poison, bounty, invulnerability and taunt)
 * along with its cover and alive flags, all driven by events. SetStatusEffectEvent adds or stacks
 * effects, TickStatusEffectEvent counts them down once per turn and clears expired ones, and
 * QueryStatusEffectsEvent fills a caller's context. Death and respawn clear stun and poison and
 * return a bountied actor to its original faction. Whenever the shown set may have changed,
 * UpdateIcons broadcasts UpdateStatusIconsEvent, where Covered needs both the cover flag and a
 * cover-like enemy state.
 */
using UnityEngine;

public class StatusEffectControl : MyBehaviour
{
    #region Subclass Information
    public class TimedStatusInfo
    {
        public int TurnsLeft;       
    }
    public class DistancedStatusInfo : TimedStatusInfo
    {
        public float Distance;
    }
    public class PoisonInfo
    {
        public int TurnsLeft;
        public int DamagePerTurn;
    }
    public class BountyInfo
    {
        public Actor.Factions NuAffiliation;
        public Actor.Factions OriginalAffiliation; 
    }
    #endregion

    //====================//

    #region Public Fields
    [HideInInspector]
    public bool Cover;
    /// <summary>
    /// A null effect field means the effect is inactive.
    /// </summary>
    public TimedStatusInfo Stun;
    public PoisonInfo Poison;
    public BountyInfo Bounty;
    public TimedStatusInfo Invulnerability;
    public DistancedStatusInfo Taunt;
    public bool Alive = true;

    /// <summary>
    /// Lets a Transition still count as covered when the state before it was Cover or Shoot.
    /// </summary>
    public EnemyStateMachine.EnemyStates LastNonTransitionState;
    public EnemyStateMachine.EnemyStates CurrentState;
    #endregion

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<EnemyStateChangeEvent>(OnEnemyStateChange);
        Subscribe<SetStatusEffectEvent>(OnSetStatusEffect);
        Subscribe<TickStatusEffectEvent>(OnStatusTick);
        Subscribe<QueryStatusEffectsEvent>(StatusQuery);
        Subscribe<ResetStunEvent>(OnResetStun);
        Subscribe<EnemyCoverExitRequestEvent>(OnCoverExit);
        Subscribe<UpdateCoverStatusEvent>(OnCoverUpdate);
        Subscribe<SetInvulnerabilityEvent>(OnSetInvulnerability);
        Subscribe<SetTauntEffectEvent>(OnSetTaunt);
        Subscribe<MarshallBattleStageChangeEvent>(OnStageChange);
        Subscribe<HealthChangesEvent>(OnHealthChange);
        Subscribe<RespawnStartsEvent>(OnRespawn);
    }

    void OnRespawn(EventContextBase context)
    {
        Alive = true; 
        Stun = null;
        Poison = null;
        if (Bounty != null)
        {
            RequestActorEventContext request = new RequestActorEventContext(this);
            Notify<RequestActorEvent>(request);
            // The bounty is dropped only once an actor answers; if none answers, it is kept and
            // retried on the next death or respawn.
            if (request.Act != null)
            {
                request.Act.Affiliation = Bounty.OriginalAffiliation;
                Bounty = null;
            }
        }
    }

    void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext healthContext = context as HealthChangesContext;
        if (healthContext.CurrentHealth <= 0)
        {
            Alive = false;
            Stun = null;
            Poison = null;
            if (Bounty != null)
            {
                RequestActorEventContext request = new RequestActorEventContext(this);
                Notify<RequestActorEvent>(request);
                if (request.Act != null)
                {
                    request.Act.Affiliation = Bounty.OriginalAffiliation;
                    Bounty = null;
                }
            }
            // Icons refresh on death only; reviving in the else branch or in OnRespawn does not
            // refresh them.
            UpdateIcons();
        }
        else
            Alive = true;
    }

    void OnStageChange(EventContextBase context)
    {
        // Resets the stun through the event, so OnResetStun here and any other subscribers all
        // run.
        Notify<ResetStunEvent>(new EventContextBase(this));
    }

    void OnSetTaunt(EventContextBase context)
    {
        var tauntContext = context as DistanceStatusEffectEventContext;
        // A non-positive turn count is ignored rather than clearing the taunt. An existing taunt
        // only gets its turns replaced and keeps its original Distance.
        if (tauntContext.TurnsOfEffect > 0)
        { 
            if (Taunt != null)
                Taunt.TurnsLeft = tauntContext.TurnsOfEffect;
            else
                Taunt = new DistancedStatusInfo() { TurnsLeft = tauntContext.TurnsOfEffect, Distance = tauntContext.Distance };
        }
    }

    void OnSetInvulnerability(EventContextBase context)
    {
        var invulnerabilityContext = context as TimedStatusEffectEventContext;
        // Zero or fewer turns clear invulnerability; OnStatusTick depends on this to expire it.
        if(invulnerabilityContext.TurnsOfEffect > 0){
            if(Invulnerability != null)
                Invulnerability.TurnsLeft = invulnerabilityContext.TurnsOfEffect;
            else
                Invulnerability = new TimedStatusInfo() { TurnsLeft = invulnerabilityContext.TurnsOfEffect };
        }
        else{
            Invulnerability = null;
        }
    }

    void OnEnemyStateChange(EventContextBase context)
    {
        var stateChangeContext = context as EnemyStateChangeContext;
        // Transition is never stored as the last state, so a chain of transitions keeps the state
        // from before them.
        if(CurrentState != EnemyStateMachine.EnemyStates.Transition)
            LastNonTransitionState = CurrentState;
        CurrentState = stateChangeContext.CurrentState;
        // The Covered icon depends on the state only while Cover is set.
        if (Cover)
            UpdateIcons();
        
    }

    void OnCoverUpdate(EventContextBase context)
    {
        var coverUpdateContext = context as ToggleEventContext;
        // Icons refresh only when the toggle actually flips the flag.
        if ((Cover && !coverUpdateContext.Toggle) || (!Cover && coverUpdateContext.Toggle))
        {
            Cover = coverUpdateContext.Toggle;
            UpdateIcons();
        }
    }

    void OnCoverExit(EventContextBase context)
    {
        Cover = false;
        UpdateIcons();
    }

    void OnResetStun(EventContextBase context)
    {
        Stun = null;
        UpdateIcons();
    }

    void StatusQuery(EventContextBase context)
    {
        var statusQueryContext = context as QueryStatusEffectEventContext;
        // Flags are only ever set to true, never false, so the caller's defaults stand for
        // inactive effects. Invulnerability and taunt also need turns left, and -1 reports no
        // taunt.
        if(Stun != null)
        {
            statusQueryContext.Stunned = true;
        }
        if(Poison != null)
        {
            statusQueryContext.Poisoned = true;
        }
        if(Bounty != null)
        {
            statusQueryContext.Bounty = true;
        }
        if(Invulnerability != null && Invulnerability.TurnsLeft > 0)
        {
            statusQueryContext.Invulnerability = true;
        }
        if(Taunt != null && Taunt.TurnsLeft > 0)
        {
            statusQueryContext.Taunt = Taunt.Distance;
        }
        else
        {
            statusQueryContext.Taunt = -1;
        }
    }

    void OnStatusTick(EventContextBase context)
    {
        var tickContext = context as ToggleEventContext;
        bool updateIcons = false;
        if (Stun != null)
        {
            if (Stun.TurnsLeft > 0) {
                Stun.TurnsLeft--;
                // Each tick that consumes a stun turn sets the caller's toggle to false. Example:
                // 1 turn becomes 0 with the toggle false, then ResetStunEvent clears the stun.
                tickContext.Toggle = false;
            }
            if (Stun.TurnsLeft <= 0)
                Notify<ResetStunEvent>(new EventContextBase(this));
        }
        if(Invulnerability != null)
        {
            Invulnerability.TurnsLeft--;
            // OnSetInvulnerability receives the decremented count and sets the field to null when
            // it reaches 0, which the next check detects. Example: 1 becomes 0, then null, so the
            // icons refresh.
            Notify<SetInvulnerabilityEvent>(new TimedStatusEffectEventContext(this, Invulnerability.TurnsLeft));
            if (Invulnerability == null)
                updateIcons = true;
        }
        if (Taunt != null)
        {
            Taunt.TurnsLeft--;
            if (Taunt.TurnsLeft <= 0)
            {
                Taunt = null;
                // Taunt is already null here, so this follow-up only informs other listeners.
                Notify<SetTauntEffectEvent>(new DistanceStatusEffectEventContext(this, -1, 0));
                updateIcons = true;
            }
        }
        if (Poison != null)
        {
            if(Poison.TurnsLeft > 0) { 
                Poison.TurnsLeft--;
                // Poison is checked for null again below, because if this notify leads to
                // OnHealthChange at zero health, Poison has already been cleared there.
                Notify<PoisonDamageEvent>(new PoisonStatusEffectEventContext(this, Poison.TurnsLeft, Poison.DamagePerTurn));
            }
            if (Poison == null || Poison.TurnsLeft <= 0)
            {
                Poison = null;
                updateIcons = true;
            }
        }
        if (updateIcons)
            UpdateIcons();
    }

    void OnSetStatusEffect(EventContextBase context)
    {
        // Dead enemies ignore new effects.
        if (!Alive)
            return;
        
        if (context is StunStatusEffectEventContext)
        {
            var stunContext = context as StunStatusEffectEventContext;
            if (Stun == null)
            {
                Stun = new TimedStatusInfo();
                Stun.TurnsLeft = stunContext.TurnsStunned;
            }
            else
                Stun.TurnsLeft += stunContext.TurnsStunned;
        }
        else if (context is PoisonStatusEffectEventContext)
        {
            var poisonStatus = context as PoisonStatusEffectEventContext;
            if (Poison == null)
            {
                Poison = new PoisonInfo();
                Poison.DamagePerTurn = poisonStatus.Damage;
                Poison.TurnsLeft = poisonStatus.TurnsLeft;
            }
            else if(Poison.DamagePerTurn == poisonStatus.Damage)
                Poison.TurnsLeft += poisonStatus.TurnsLeft;
            else if(Poison.DamagePerTurn < poisonStatus.Damage)
            {
                Poison.TurnsLeft = poisonStatus.TurnsLeft;
                Poison.DamagePerTurn = poisonStatus.Damage;
            }
        }
        else if(context is BountyStatusEffectEventContext)
        {
            // Only the first bounty is recorded; its original faction is what death and respawn
            // restore.
            if (Bounty == null)
            {
                Bounty = new BountyInfo();
                Bounty.NuAffiliation = Actor.Factions.Outlaw;//enum technically modifiable via inspector, this is for generic
                Bounty.OriginalAffiliation = (context as BountyStatusEffectEventContext).OriginalFaction;
            }
        }
        // Refreshes icons even when the incoming effect changed nothing.
        UpdateIcons();
    }

    public void UpdateIcons()
    {
        QueryStatusEffectEventContext statusUpdateContext = new QueryStatusEffectEventContext(this);
        if(Stun != null)
        {
            statusUpdateContext.Stunned = true;
        }
        if(Poison != null)
        {
            statusUpdateContext.Poisoned = true;
        }
        if(Bounty != null)
        {
            statusUpdateContext.Bounty = true;
        }
        // Cover or Shoot counts directly, and a Transition counts when it came from either of
        // them.
        var covered = CurrentState == EnemyStateMachine.EnemyStates.Cover
            || CurrentState == EnemyStateMachine.EnemyStates.Shoot
            || (CurrentState == EnemyStateMachine.EnemyStates.Transition && (
                LastNonTransitionState == EnemyStateMachine.EnemyStates.Cover
                || LastNonTransitionState == EnemyStateMachine.EnemyStates.Shoot
            ));
        statusUpdateContext.Covered = Cover && covered;
        Notify<UpdateStatusIconsEvent>(statusUpdateContext);
    }
}
