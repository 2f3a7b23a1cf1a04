/*
 * Plays the particle system on this object whenever a player state change event reports Impact as
 * the current state.
 */
using UnityEngine;

public class PlayAnimationOnFallImpact : MyBehaviour
{
  ParticleSystem ThisParticleSystem;
  public override void Start()
  {
    base.Start();
    ThisParticleSystem = GetComponent<ParticleSystem>();
  }
  protected override void SubscribeForEvents()
  {
    base.SubscribeForEvents();
    Subscribe<PlayerStateChangesEvent>(new EventManager.Subscriber(OnPlayerStateChanges), false);
  }
  void OnPlayerStateChanges(EventContextBase context)
  {
    PlayerStateChangesContext thisContext = (PlayerStateChangesContext)context;
    // Only the first layer's state is checked, so Impact on any other layer plays nothing.
    if (thisContext.CurrentState[0] == PlayerStateSystemHub.StateNames.Impact)
    {
      ThisParticleSystem.Play();
    }
  }
}
