/*
 * Adds configured score to the current level when an event concerns this object: this enemy dying
 * to a primary or melee weapon, the player entering or leaving an area, or the player dying. Each
 * award raises CurrentScore, broadcasts the new total and, for non-zero amounts, spawns a floating
 * score notification. ParseScoreConditions subscribes only to the events the configured conditions
 * need. An awarded flag limits the object to one award until an EnemyRespawnsEvent for the same
 * object re-arms it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoreReward : MyBehaviour {
    public enum ScoringTypes
    {
        OnKill,
        OnSkillKill,
        OnHeadshotKill,
        OnDeath,
        OnAreaEnter,
        OnAreaExit,
    };

    [System.Serializable]
    public class ScoreCondition
    {
        [Tooltip("When to award given amout of score.")]
        [SerializeField]
        public ScoringTypes type;

        [Tooltip("Amount of score to be given.")]
        [SerializeField]
        public int score = 500;
    }

    [Tooltip("List of events and values when to award score.")]
    public ScoreCondition[] scoreConditions;
    
    /// <summary>
    /// Set after a successful award; it blocks further awards until OnEnemyRespawn clears it.
    /// </summary>
    bool awarded = false;
    [Tooltip("If set to something other then (0,0,0) it overrides the default placement.(Position of this gameObject)")]
    public Vector3 initialPosition = Vector3.zero;
    
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<EnemyRespawnsEvent>(OnEnemyRespawn);
        // Subscriptions follow scoreConditions as it is at this point.
        ParseScoreConditions();
    }
    public void OnEnemyDead(EventContextBase eventContext)
    { 
        if (awarded)
            return;

        if (GameControl.Instance == null || GameControl.Instance.InfoAboutCurrentLevel == null)
            return;

        EnemyEventContext dieEventContext = eventContext as EnemyEventContext;
        // The death event reaches every listener, so only this object's own death is scored.
        if (dieEventContext.Actor.gameObject != this.gameObject)
            return;

        // Primary weapon maps to OnKill and melee to OnSkillKill. Any other damage type skips both
        // branches but still marks the reward as awarded.
        if (dieEventContext.sourceOfLastHealthChange == Ammo.DamageType.PrimaryWeapon)
        {
            int score = GetConditionValue(ScoringTypes.OnKill);
            GameControl.Instance.InfoAboutCurrentLevel.CurrentScore += score;
            Notify<ScorePointsChangeEvent>(new ScorePointsChangeEventContext(this, GameControl.Instance.InfoAboutCurrentLevel.CurrentScore));
            // A zero score returns before awarded is set, so the reward stays armed; the unchanged
            // total is still broadcast.
            if (score == 0)
                return;
            Notify<ScoreNotificationSpawnEvent>(new ScoreNotificationSpawnEventContext(this, initialPosition.magnitude > 0.1f ? (Vector2)initialPosition : (Vector2)transform.position, score));
        }
        else if (dieEventContext.sourceOfLastHealthChange == Ammo.DamageType.MeleeWeapon)
        {
            int score = GetConditionValue(ScoringTypes.OnSkillKill);
            GameControl.Instance.InfoAboutCurrentLevel.CurrentScore += score;
            Notify<ScorePointsChangeEvent>(new ScorePointsChangeEventContext(this, GameControl.Instance.InfoAboutCurrentLevel.CurrentScore));
            if (score == 0)
                return;
            Notify<ScoreNotificationSpawnEvent>(new ScoreNotificationSpawnEventContext(this, initialPosition.magnitude>0.1f ? (Vector2)initialPosition : (Vector2)transform.position, score));
        }

        awarded = true;
    }
    public void OnObjectEntersArea(EventContextBase eventContext)
    {
        if (awarded)
            return;

        AreaEventContext enterEventContext = eventContext as AreaEventContext;

        // Only objects tagged Player score.
        if (enterEventContext.ObjectTag != "Player")
            return;

        // Entering and leaving are both handled here; an unconfigured direction yields 0, which
        // leaves the reward armed.
        if (enterEventContext.IsEntering)
        {
            int score = GetConditionValue(ScoringTypes.OnAreaEnter);
            GameControl.Instance.InfoAboutCurrentLevel.CurrentScore += score;
            Notify<ScorePointsChangeEvent>(new ScorePointsChangeEventContext(this, GameControl.Instance.InfoAboutCurrentLevel.CurrentScore));
            if (score == 0)
                return;
            Notify<ScoreNotificationSpawnEvent>(new ScoreNotificationSpawnEventContext(this, initialPosition.magnitude > 0.1f ? (Vector2)initialPosition : (Vector2)transform.position, score));
        }
        else
        {
            int score = GetConditionValue(ScoringTypes.OnAreaExit);
            GameControl.Instance.InfoAboutCurrentLevel.CurrentScore += score;
            Notify<ScorePointsChangeEvent>(new ScorePointsChangeEventContext(this, GameControl.Instance.InfoAboutCurrentLevel.CurrentScore));
            if (score == 0)
                return;
            Notify<ScoreNotificationSpawnEvent>(new ScoreNotificationSpawnEventContext(this, initialPosition.magnitude > 0.1f ? (Vector2)initialPosition : (Vector2)transform.position, score));
        }

        awarded = true;
    }
    public void OnPlayerDeath(EventContextBase eventContext)
    {
        if (awarded)
            return;

        int score = GetConditionValue(ScoringTypes.OnDeath);
        GameControl.Instance.InfoAboutCurrentLevel.CurrentScore += score;
        Notify<ScorePointsChangeEvent>(new ScorePointsChangeEventContext(this, GameControl.Instance.InfoAboutCurrentLevel.CurrentScore));
        if (score == 0)
            return;
        // Death notifications always appear at the object's position and ignore initialPosition.
        Notify<ScoreNotificationSpawnEvent>(new ScoreNotificationSpawnEventContext(this, transform.position, score));
        awarded = true;
    }

    public void OnEnemyRespawn(EventContextBase eventContext)
    {
        EnemyEventContext respawnedEnemy = eventContext as EnemyEventContext;
        // Re-arms only when the respawned enemy is this object.
        if (respawnedEnemy.Actor.gameObject == this.gameObject)
            awarded = false;
    }

    /// <summary>
    /// Returns the first matching condition, so duplicates after it are ignored; a missing type
    /// yields 0, which awards nothing and leaves the reward armed.
    /// </summary>
    public int GetConditionValue(ScoringTypes scoringType)
    {
        for (int i = 0; i < scoreConditions.Length; i++)
        {
            if (scoreConditions[i].type == scoringType)
                return scoreConditions[i].score;
        }
        return 0;
    } 

    public void ParseScoreConditions()
    {
        // These flags keep each handler to one subscription even when both kill types, or both
        // area types, are configured.
        bool enteredSubscribed = false, diedSubscribed = false;
        for (int i = 0; i < scoreConditions.Length; i++)
        {
            switch (scoreConditions[i].type)
            {
                case ScoringTypes.OnKill:
                case ScoringTypes.OnSkillKill:
                    if (!diedSubscribed)
                    {
                        Subscribe<EnemyDiesEvent>(OnEnemyDead);
                        diedSubscribed = true;
                    }
                    break; 
                case ScoringTypes.OnAreaEnter:
                case ScoringTypes.OnAreaExit:
                    if (!enteredSubscribed)
                    {
                        Subscribe<ObjectEntersOrExitsAreaEvent>(OnObjectEntersArea);
                        enteredSubscribed = true;
                    }
                    break;
                case ScoringTypes.OnDeath:
                    Subscribe<PlayerDiesEvent>(OnPlayerDeath);
                    break;
            }
        }
    }
}
