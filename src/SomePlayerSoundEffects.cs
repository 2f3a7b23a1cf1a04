/*
 * Follows vertical state from physics events and asks AudioSystem to destroy the gliding audio
 * source when the character stops falling. It stops that source while playing whenever the
 * player's first state is anything other than JumpFall.
 */
using UnityEngine;
using static AudioSystem;

[System.Obsolete]
public class SomePlayerSoundEffects : MyBehaviour {
    public SoundBundle GlidingSoundsBundle;
    public SoundBundle FallImpactSoundsBundle;

    private PhysicsSensors.VerticalStates CurrentVerticalState;
    private AudioSource GlidingDynamicAudioSource;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<PhysicsStateChangesEvent>(OnPhysicsStateChanges);
        Subscribe<PlayerStateChangesEvent>(OnPlayerStateChanges);
    }
    private void OnPhysicsStateChanges(EventContextBase context)
    {
        PhysicsStateChangesContext stateChangesContext = (PhysicsStateChangesContext)context;
        // Compared with the cached state, so only real changes act; leaving IN_THE_AIR_MOVING_DOWN
        // for any other state destroys the source.
        if(stateChangesContext.CurrentVerticalState != CurrentVerticalState)
        {
            if (stateChangesContext.CurrentVerticalState != PhysicsSensors.VerticalStates.IN_THE_AIR_MOVING_DOWN
                && stateChangesContext.PreviousVerticalState == PhysicsSensors.VerticalStates.IN_THE_AIR_MOVING_DOWN)
                AudioSystem.Instance.DestroyDynamicAudioSource(GlidingDynamicAudioSource);
        }
        CurrentVerticalState = stateChangesContext.CurrentVerticalState;
    }
    private void OnPlayerStateChanges(EventContextBase context)
    {
        PlayerStateChangesContext stateChangesContext = (PlayerStateChangesContext)context;

        // Only the first entry of CurrentState is checked.
        if(stateChangesContext.CurrentState[0] != PlayerStateSystemHub.StateNames.JumpFall)
            if (GlidingDynamicAudioSource != null && GlidingDynamicAudioSource.isPlaying)
                GlidingDynamicAudioSource.Stop();
    }
}
