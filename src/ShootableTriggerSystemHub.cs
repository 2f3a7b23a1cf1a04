/*
 * A shootable switch that sends TripWireActivatedEvent and plays its break animation when its
 * children's health first reaches zero. ShouldRespawn turns false once the player reaches a
 * respawn point while the switch is broken, and after that respawns keep it broken. Saved state
 * restores both flags and the broken pose.
 */
using UnityEngine;
using Spine.Unity;

public class ShootableTriggerSystemHub : SystemHubBase, ISerializeLevelObject
{
    public SkeletonAnimation SwitchAnimation;
    public string IdleAnimationName;
    public string BreakAnimationName;
    public string IdleBrokenAnimationName;
    bool ShotDown;
    public string serializationTag;
    bool ShouldRespawn;
    public string SerializationTag
    {
        get { return serializationTag; }
    }
    public override void Start()
    {
        base.Start();
        ShotDown = false;
        ShouldRespawn = true;
        SetAnimation(IdleAnimationName, true);
    }
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<RespawnStartsEvent>(OnRespawn);
        Subscribe<PlayerEntersRespawnPointEvent>(OnEnterRespawn);
        SubscribeAsChild<HealthChangesEvent>(OnHealthChange, this);
    }
    void OnEnterRespawn(EventContextBase context)
    {
        if (ShouldRespawn)
            ShouldRespawn = !ShotDown;
    }
    /// <summary>
    /// Respawn restores the idle state only while ShouldRespawn holds.
    /// </summary>
    void OnRespawn(EventContextBase context)
    {
        if (!ShouldRespawn)
            return;
        ShotDown = false;
        SetAnimation(IdleAnimationName, true);
    }
    void OnHealthChange(EventContextBase context)
    {
        HealthChangesContext h = context as HealthChangesContext;
        // Later hits at zero or below are ignored while ShotDown holds.
        if (ShotDown == false && h.CurrentHealth <= 0)
        {
            ShotDown = true;
            Notify<TripWireActivatedEvent>(new EventContextBase(this));
            SetAnimation(BreakAnimationName, false);
        }
    }

    public void SetAnimation(string name, bool loop)
    {
        // A missing SwitchAnimation just skips playback.
        if (SwitchAnimation != null)
            SwitchAnimation.AnimationState.SetAnimation(0, name, loop);
    }

    public SerializationDataBase GetSerializationData()
    {
        return new TrapBasicData(SerializationTag) { Triggered = ShotDown };
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        TrapBasicData d = data as TrapBasicData;
        ShotDown = d.Triggered;
        ShouldRespawn = !ShotDown;
        if (ShotDown)
            SetAnimation(BreakAnimationName, false);
    }
    public void LoadSerializedData(ES2Reader reader)
    {
        // Reads a single bool as the triggered state.
        ShotDown = reader.Read<bool>();
        ShouldRespawn = !ShotDown;
        if (ShotDown)
            SetAnimation(BreakAnimationName, false);
    }

    public void OnLevelLoaded()
    {
    }
}
