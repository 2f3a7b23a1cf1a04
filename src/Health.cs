/*
 * Holds an object's hit points and applies the damage, kills, heals and resets that arrive as
 * events on its system hub. Handlers turn each event into Damage, UnconditionalKill, Heal or a
 * direct assignment. Each path that changes health ends in InformAboutCurrentHealth, which
 * broadcasts HealthChangesEvent and, at zero or less, ParentSystemHubDiesEvent. Damage and kills
 * also raise RecordDamageEvent with a negative amount for scoring. Shot and bag handlers write the
 * amount removed back into their context so the receiver that sent the event can return it.
 */
using UnityEngine;
using System;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;

public class Health : MyBehaviour
{
    [Tooltip("Is this object immune to damage dealt by dynamites?")]
    public bool ImmuneToDynamites;

    [HideInInspector]
    [SerializeField]
    private bool isImmortal;

    /// <summary>
    /// Blocks Damage and fullDamage only; UnconditionalKill and poison damage do not check it.
    /// </summary>
    [ExposeProperty()]
    public bool IsImmortal
    {
        get => isImmortal;
        set => isImmortal = value;
    }

    /// <summary>
    /// Preset name passed to the ProCamera2D shake on every damaging hit; an empty string turns the
    /// shake off.
    /// </summary>
    public string HitShakePreset;

    [Tooltip("Maximum HP of this object")]
    public int maxHealth = 100;

    [Tooltip("Current amount of HP")]
    public int currentHealth = 100;


    // SYSTEM EVENTS CONTROL BLOCK

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        Subscribe<ObjectTouchesKillerEvent>(OnTouchOfKiller);
        Subscribe<ExplosiveBagHitEvent>(OnExplosiveBagHit);
        Subscribe<DamageIsDealtToAreaEvent>(OnDamageIsDealtToArea);
        Subscribe<RespawnStartsEvent>(OnRespawnStarts);
        Subscribe<InstantKillEvent>(OnInstantKill);
        Subscribe<HealTargetEvent>(OnHeal);
        Subscribe<HeadshotHitEvent>(OnHeadshot);
        Subscribe<BodyshotHitEvent>(OnBodyshot);

        Subscribe<LevelLoadFinishedEvent>(OnLoadFinished);
        Subscribe<SetHealthEvent>(OnSetHealth);
        Subscribe<SetInvulnerabilityEvent>(OnInvulnerability);
        Subscribe<PoisonDamageEvent>(OnPoisonDamage);
    }

    void OnExplosiveBagHit(EventContextBase context)
    {
        ObjectTouchesKillerContext newContext = (ObjectTouchesKillerContext)context;

        // Reacts only to bags hit on this object's own hub, and only while it is alive.
        if (newContext.ObjectSystemHub == ParentSystemHub &&
            currentHealth > 0)
        {
            // The full remaining health is written before the kill zeroes it, so
            // ExplosionBagReciever can return it.
            newContext.HealthChange = currentHealth;
            UnconditionalKill(newContext.Source.transform.position, ParentSystemHub.transform.position.DirectionTo(newContext.Source.transform.position), newContext.DmgType, newContext.SmallDeath);
        }
    }

    void OnBodyshot(EventContextBase context)
    {
        HeadshotHitEventContext newContext = context as HeadshotHitEventContext;
        // Change is min(health, damage): with 30 HP and 50 damage it is 30. It is set before
        // Damage runs, so it does not take immortality into account.
        newContext.Change = (currentHealth > newContext.Damage) ? newContext.Damage : currentHealth;
        Damage(newContext.Damage, newContext.PositionOfDamager, newContext.DmgType);
    }

    void OnPoisonDamage(EventContextBase context)
    {
        PoisonStatusEffectEventContext newContext = context as PoisonStatusEffectEventContext;

        // Subtracted directly, bypassing immortality and the zero floor of Damage, so health can
        // go below zero; the damage is recorded as SkillMelee.
        currentHealth -= newContext.Damage;
        Notify<RecordDamageEvent>(new ScoreRecordEventContext(this, -newContext.Damage, Ammo.DamageType.SkillMelee));

        InformAboutCurrentHealth(-newContext.Damage, transform.position, Vector2.zero);
    }

    void OnInvulnerability(EventContextBase context)
    {
        TimedStatusEffectEventContext newContext = context as TimedStatusEffectEventContext;

        // Any positive turn count turns immortality on; zero or less turns it off.
        if (newContext.TurnsOfEffect > 0)
        {
            IsImmortal = true;
        }
        else
        {
            IsImmortal = false;
        }
    }

    void OnSetHealth(EventContextBase context)
    {
        HealthChangesContext newContext = context as HealthChangesContext;

        currentHealth = newContext.CurrentHealth;

        // Passes the new health itself as the change value, not a difference.
        InformAboutCurrentHealth(currentHealth, newContext.Source.transform.position, Vector2.zero, Ammo.DamageType.Enviromental);
    }

    void OnLoadFinished(EventContextBase context)
    {
        LoadFinishedEventContext newContext = context as LoadFinishedEventContext;

        // Health is taken from the checkpoint's saved player HP.
        currentHealth = newContext.CurrentCheckpoint.CurrentPlayerHP;

        InformAboutCurrentHealth(currentHealth, ParentSystemHub.transform.position, Vector2.zero);
    }

    void OnHeadshot(EventContextBase context)
    {
        HeadshotHitEventContext newContext = context as HeadshotHitEventContext;

        // Headshots deal one extra point: 10 damage becomes 11, and with 5 HP left Change reports
        // 5.
        int add = newContext.Damage + 1;
        newContext.Change = (currentHealth < add) ? currentHealth : add;
        
        Damage(add, newContext.PositionOfDamager, newContext.DmgType);
    }

    void OnHeal(EventContextBase context)
    {
        HealEventContext newContext = context as HealEventContext;

        Heal(newContext.HealAmount);
    }

    void OnInstantKill(EventContextBase context)
    {
        HealthChangesContext newContext = context as HealthChangesContext;

        if (currentHealth > 0)
        {
            UnconditionalKill(context.Source.transform.position, ParentSystemHub.transform.position.DirectionTo(context.Source.transform.position), newContext.SourceOfChange);
        }
    }

    void OnRespawnStarts(EventContextBase context)
    {
        RespawnEventContext newContext = context as RespawnEventContext;

        // The player resumes with the HP stored at the active respawn point; anything else
        // respawns at full health.
        if (ParentSystemHub is PlayerSystemHub)
        {
            currentHealth = newContext.CurrentlyActiveRespawnPoint.CurrentCondition.CurrentHP;

            InformAboutCurrentHealth(currentHealth, ParentSystemHub.transform.position, Vector2.zero);
        }
        else
        {
            FullHeal();
        }
    }

    void OnTouchOfKiller(EventContextBase context)
    {
        ObjectTouchesKillerContext newContext = (ObjectTouchesKillerContext)context;

        if (newContext.ObjectSystemHub == ParentSystemHub &&
            currentHealth > 0)
        {
            newContext.HealthChange = currentHealth;
            // Uses the untyped kill, so the health events carry DamageType.None.
            UnconditionalKill(newContext.Source.transform.position, ParentSystemHub.transform.position.DirectionTo(newContext.Source.transform.position), newContext.SmallDeath);
        }
    }

    void OnDamageIsDealtToArea(EventContextBase context)
    {
        DamageIsDealtToAreaContext newContext = (DamageIsDealtToAreaContext)context;

        // Only hubs listed in the area are damaged, and dynamite-immune objects skip dynamite
        // blasts. Area damage uses the default source type and sends no hit event.
        if (newContext.SystemHubsInArea.Contains(ParentSystemHub))
        {
            if (ImmuneToDynamites && newContext.DealtByDynamite)
                return;
            else
            {
                Damage(newContext.DamageAmount, newContext.DamageSource.transform.position, ParentSystemHub.transform.position.DirectionTo(newContext.DamageSource.transform.position));
            }
        }
    }

    // WORK WITH HEALTH METHODS

    public void Damage
        (
        int damageAmount,
        Vector2 positionOfDamager,
        Vector2 directionToDamager,
        Ammo.DamageType sourceOfChange = Ammo.DamageType.None,
        bool sendHitEvent = false,
        bool smallDeath = false
        )
    {
        // Immortal or already dead objects ignore damage entirely, so no shake, score or health
        // event fires.
        if (!IsImmortal && currentHealth > 0)
        {
            int damagedAmount;
            // Overkill is clamped: with 30 HP and 50 damage the recorded change is -30 and health
            // becomes 0; with 100 HP and 20 damage it is -20 and health becomes 80.
            if (currentHealth - damageAmount <= 0)
            {
                damagedAmount = -currentHealth;
                currentHealth = 0;
            }
            else
            {
                damagedAmount = -damageAmount;
                currentHealth -= Mathf.Abs(damageAmount);
            }

            if (HitShakePreset != string.Empty)
            {
                ProCamera2DShake.Instance.ShakeUsingPreset(HitShakePreset);
            }

            // OnHitByShotEvent is sent only when the caller asks for it; the short overload asks
            // for it on weapon and skill damage.
            if (sendHitEvent)
            {
                Notify<OnHitByShotEvent>(new EventContextBase(this));
            }

            // Score gets the negative amount actually removed, not the requested damage.
            Notify<RecordDamageEvent>(new ScoreRecordEventContext(this, damagedAmount, sourceOfChange));

            InformAboutCurrentHealth(damagedAmount, positionOfDamager, directionToDamager, sourceOfChange, smallDeath);
        }
    }

    public void Damage(int damageAmount, Vector2 positionOfDamager, Ammo.DamageType sourceOfChange = Ammo.DamageType.None, bool smallDeath = false)
    {
        // Only melee, primary weapon and the two skill types count as shots that raise
        // OnHitByShotEvent.
        bool sendEvent = (
                sourceOfChange == Ammo.DamageType.MeleeWeapon ||
                sourceOfChange == Ammo.DamageType.PrimaryWeapon ||
                sourceOfChange == Ammo.DamageType.SkillMelee ||
                sourceOfChange == Ammo.DamageType.SkillWeapon);
        // The direction to the damager is derived from the parent hub's position.
        Damage(damageAmount, positionOfDamager, ParentSystemHub.transform.position.DirectionTo(positionOfDamager), sourceOfChange, sendEvent, smallDeath);
    }

    public void fullDamage(Vector2 positionOfDamager, Vector2 directionToDamager, Ammo.DamageType sourceOfChange = Ammo.DamageType.None)
    {
        // Unlike Damage, this does not require health above zero, so on an already dead object it
        // records 0 and raises the death event again.
        if (!isImmortal)
        {
            int damagedAmount = -currentHealth;
            currentHealth = 0;

            Notify<RecordDamageEvent>(new ScoreRecordEventContext(this, damagedAmount, sourceOfChange));

            InformAboutCurrentHealth(damagedAmount, positionOfDamager, directionToDamager, sourceOfChange);
        }
    }

    public void fullDamage(Vector2 positionOfDamager)
    {
        fullDamage(positionOfDamager, ParentSystemHub.transform.position.DirectionTo(positionOfDamager));
    }

    /// <summary>
    /// Ignores immortality; callers check that health is above zero before calling. This variant
    /// passes no damage type to the score record.
    /// </summary>
    private void UnconditionalKill(Vector2 positionOfDamager, Vector2 directionToDamager, bool smallDeath = false)
    {
        int damagedAmount = -currentHealth;
        currentHealth = 0;

        Notify<RecordDamageEvent>(new ScoreRecordEventContext(this, damagedAmount));

        InformAboutCurrentHealth(damagedAmount, positionOfDamager, directionToDamager, smallDeath:smallDeath);
    }

    /// <summary>
    /// Same as the untyped kill, but the damage type reaches both the score record and the health
    /// events.
    /// </summary>
    private void UnconditionalKill(Vector2 positionOfDamager, Vector2 directionToDamager, Ammo.DamageType type, bool smallDeath = false)
    {
        int damagedAmount = -currentHealth;
        currentHealth = 0;

        Notify<RecordDamageEvent>(new ScoreRecordEventContext(this, damagedAmount, type));

        InformAboutCurrentHealth(damagedAmount, positionOfDamager, directionToDamager, type, smallDeath);
    }

    public void Heal(int healAmount)
    {
        // Zero heals are dropped so that no notification or event fires.
        if (healAmount == 0)
            return;

        int healedAmount;
        // Healing is capped at maxHealth: at 90/100, a heal of 25 restores 10 and health becomes
        // 100.
        if (currentHealth + healAmount > maxHealth)
        {
            healedAmount = maxHealth - currentHealth;
            currentHealth = maxHealth;
        }
        else
        {
            healedAmount = healAmount;
            currentHealth += Mathf.Abs(healAmount);
        }
        
        // The on-screen notification and its sprite use the requested amount (25 in that example),
        // while the score and health events get the 10 actually healed.
        Notify<NotificationSpawnEvent>(new NotificationContext(this, transform.position, NotificationSpawner.NotificationTypes.Bloodsucking, healAmount.ToString(), GetHelaingSprite(healAmount)));
        Notify<RecordHealEvent>(new ScoreRecordEventContext(this, healedAmount));
        InformAboutCurrentHealth(healedAmount, ParentSystemHub.transform.position, Vector2.zero);
    }

    private void FullHeal()
    {
        // Does nothing when already full; unlike Heal, it raises no notification or
        // RecordHealEvent.
        if(currentHealth != maxHealth)
        {
            int healedAmount = maxHealth - currentHealth;
            currentHealth = maxHealth;

            InformAboutCurrentHealth(healedAmount, ParentSystemHub.transform.position, Vector2.zero);
        }
    }

    private void InformAboutCurrentHealth
        (
        int change,
        Vector2 positionOfHealthChangeSource,
        Vector2 directionToHealthChangeSource,
        Ammo.DamageType sourceOfChange = Ammo.DamageType.None,
        bool smallDeath = false
        )
    {
        // HealthChangesEvent always fires and carries current health, max health and the change;
        // the hit receivers use it to switch off their colliders on death.
        Notify<HealthChangesEvent>(new HealthChangesContext(this, currentHealth, maxHealth, change, positionOfHealthChangeSource, directionToHealthChangeSource, sourceOfChange, smallDeath));

        // Each call that leaves health at zero or below also raises ParentSystemHubDiesEvent.
        if (currentHealth <= 0)
        {
            Notify<ParentSystemHubDiesEvent>(new HealthChangesContext(this, positionOfHealthChangeSource, sourceOfChange));
        }
    }

    public void SetStunned(int turns)
    {
        // Dead objects are not stunned.
        if (currentHealth > 0)
        {
            Notify<SetStatusEffectEvent>(new StunStatusEffectEventContext(this, turns));
        }
    }

    public AmmoDestructionDeley GetDestructionDelay()
    {
        // The delay script comes from whichever handler fills DelayScript; this component only
        // asks for it.
        DestructionDelayEventContext delayContext = new DestructionDelayEventContext(this);
        Notify<GetDestructionDelayEvent>(delayContext);
        return delayContext.DelayScript;
    }

    public Sprite GetHelaingSprite(int amount)
    {
        // Picks the sprite whose Amount matches exactly, falls back to the first entry, and
        // returns null when the list is empty.
        for (int i = 0; i < SpriteManager.Instance.HealingNotifications.Count; ++i)
        {
            if (SpriteManager.Instance.HealingNotifications[i].Amount == amount)
                return SpriteManager.Instance.HealingNotifications[i].Spr;
        }

        if (SpriteManager.Instance.HealingNotifications.Count > 0)
        {
            return SpriteManager.Instance.HealingNotifications[0].Spr;
        }

        return null;
    }
}
