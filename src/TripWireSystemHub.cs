/*
 * A wire that breaks the first time its child area reports an event, playing the break animation
 * and sending TripWireActivatedEvent. Respawns restore the idle wire until the player reaches a
 * respawn point after it has tripped. From then on, and whenever saved state marks it tripped, it
 * stays broken.
 */
using UnityEngine;
using Spine.Unity;

public class TripWireSystemHub : SystemHubBase , ISerializeLevelObject
{
    public SkeletonAnimation WireAnimation;
    public string IdleAnimationName;
    public string BreakAnimationName;
    bool Tripped;
    public string serializationTag;
    bool ShouldRespawn;
    public string SerializationTag
    {
        get { return serializationTag; }
    }
    public override void Start()
    {
        base.Start();
        Tripped = false;
        ShouldRespawn = true;
        WireAnimation.AnimationState.SetAnimation(0, IdleAnimationName, true);
    }
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        // No tag or IsEntering check is made, so any enter or exit reported by the child area
        // trips the wire.
        SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnPlayerEnters, this);
        Subscribe<RespawnStartsEvent>(OnRespawn);
        Subscribe<PlayerEntersRespawnPointEvent>(OnEnterRespawn);
    }
    void OnEnterRespawn(EventContextBase context)
    {
        // Once cleared, this stays cleared, since only saved data sets it again.
        if (ShouldRespawn)
            ShouldRespawn = !Tripped;
    }
    void OnRespawn(EventContextBase context)
    {
        if (!ShouldRespawn)
            return;
        Tripped = false;
        WireAnimation.AnimationState.SetAnimation(0, IdleAnimationName, true);
    }
    void OnPlayerEnters(EventContextBase context)
    {
        if (!Tripped)
        {
            Tripped = true;
            WireAnimation.AnimationState.SetAnimation(0, BreakAnimationName, false);
            Notify<TripWireActivatedEvent>(new EventContextBase(this));
        }
    }

    public SerializationDataBase GetSerializationData()
    {
        return new TrapBasicData(SerializationTag) { Triggered = Tripped };
    }

    public void SetSerializedData(SerializationDataBase data)
    {
        TrapBasicData d = data as TrapBasicData;
        Tripped = d.Triggered;
        ShouldRespawn = !Tripped;
        if (Tripped)
            WireAnimation.AnimationState.SetAnimation(0, BreakAnimationName, false);
    }
    public void LoadSerializedData(ES2Reader reader)
    {
        // A single bool holds the tripped state. ShouldRespawn follows from it, so a wire saved as
        // broken is not restored on respawn.
        Tripped = reader.Read<bool>();
        ShouldRespawn = !Tripped;
        if (Tripped)
            WireAnimation.AnimationState.SetAnimation(0, BreakAnimationName, false);
    }

    public void OnLevelLoaded()
    {
    }
}
