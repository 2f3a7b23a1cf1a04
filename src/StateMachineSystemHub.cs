/*
 * Tracks a current and previous state for each animation layer, all starting at Idle, and links
 * every state machine behaviour on the Animator to this hub. Start sizes the arrays, registers the
 * behaviours, then enables the Animator.
 */
using System.Collections.Generic;
using UnityEngine;

using Spine.Unity;

using static PlayerStateSystemHub;

[RequireComponent(typeof(Animator))]
public class StateMachineSystemHub : SystemHubBase
{
  public List<MyStateMachineBehaviour> MachineStates;
  public Animator Animator;
  public SkeletonAnimation AnimationTarget;
  [ReadOnly] public PlayerStateSystemHub.StateNames[] CurrentState;
  /// <summary>
  /// Start replaces this two-element array with one sized by NumberOfLayers.
  /// </summary>
  [ReadOnly] public PlayerStateSystemHub.StateNames[] PreviousState = new StateNames[2];
  public virtual int NumberOfLayers { get { return 2; } }
  public StateNames this[int i]
  {
    get { return CurrentState[i]; }
  }
  public override void Start()
  {
    base.Start();

    CurrentState = new StateNames[NumberOfLayers];
    PreviousState = new StateNames[NumberOfLayers];

    for (int i = 0; i < NumberOfLayers; i++)
    {
      CurrentState[i] = StateNames.Idle;
      PreviousState[i] = StateNames.Idle;
    }
    RegisterAllChildren();
    // The Animator is enabled only after every behaviour has its parent hub set and its events
    // subscribed.
    Animator.enabled = true;
  }

  public virtual void RegisterAllChildren()
  {
    var allStateMachines = Animator.GetBehaviours<MyStateMachineBehaviour>();
    for (int i = 0; i < allStateMachines.Length; i++)
    {
      if (allStateMachines[i] is PlayerStateBase)
      {
        PlayerStateBase thisState = allStateMachines[i] as PlayerStateBase;
        thisState.EncodeAnimations();
      }
      allStateMachines[i].ParentStateMachine = this;
      allStateMachines[i].SubscribeForEvents();
    }
  }
}
