/*
 * Links a Unity Animator to a Spine skeleton for an interactable object. Start hands this machine
 * to every InteractibleState behaviour, collects the animations that should report their end, and
 * then listens to the skeleton's completion and event callbacks. A completed animation whose name
 * contains one of those entries is queued, and a coroutine turns each queued entry into an
 * AnimationEnd trigger, three seconds apart. StateChanged, called by the states, records the
 * change and clears any pending AnimationEnd trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

public class InteractibleStateMachine : MyBehaviour {
    public SkeletonAnimation AnimationTarget;
    public BattleArenaInteractableObject.StateOfInteractible CurrentState;
    public BattleArenaInteractableObject.StateOfInteractible PreviousState;
    public Animator Animator;
    public List<string> CompletedCallbackAnimations = new List<string>();
    public Queue<string> AnimationEndQueue = new Queue<string>();

	private Coroutine AnimationEndCoroutine;
	private Coroutine SafeGuardCoroutine;
    
    public override void Start() {
        base.Start();
        RegisterChildren();
		AnimationTarget.AnimationState.Event += Animation_Event;
		AnimationTarget.AnimationState.Complete += AnimationState_Complete;
    }

    /// <summary>
    /// The match is by substring. An entry already waiting in the queue ends the whole scan, so one
    /// completion never queues the same entry twice.
    /// </summary>
    void AnimationState_Complete(TrackEntry trackEntry) {
        string name = trackEntry.Animation.Name;
        for (int i = 0; i < CompletedCallbackAnimations.Count; i++) {
            if(name.Contains(CompletedCallbackAnimations[i])) {
				if (AnimationEndQueue.Contains(CompletedCallbackAnimations[i])) {
					break;
				}
				AnimationEndQueue.Enqueue(CompletedCallbackAnimations[i]);
				if (AnimationEndCoroutine == null) {
					AnimationEndCoroutine = StartCoroutine(AnimationEndQueueController());
				}
			}
		}
    }

	/// <summary>
	/// Only the gatling_shot event is acted on; any other event is just logged.
	/// </summary>
	void Animation_Event(TrackEntry trackEntry, Spine.Event e) {
		string eventName = e.ToString();
		Log(eventName);
		switch(eventName) {
			case "gatling_shot":
				this.Notify<GatlingShotEvent>(new EventContextBase(this));
				break;
		}
	}
 
    public void SetBool(string name, bool value) {
        Animator.SetBool(name, value);
    }

    public void SetTrigger(string name) {
        Animator.SetTrigger(name);
    }

    //AI disrupt bug fix
    public void StateChanged(InteractibleState state) {
        if (SafeGuardCoroutine != null) {
            StopCoroutine(SafeGuardCoroutine);
            SafeGuardCoroutine = null;
        }
        // Clearing the trigger keeps an AnimationEnd set for the old state from advancing the new
        // one.
        Animator.ResetTrigger("AnimationEnd");
        PreviousState = CurrentState;
        CurrentState = state.State;
    }

    public void RegisterChildren() {
        InteractibleState[] states = Animator.GetBehaviours<InteractibleState>();
        for (int i = 0; i < states.Length; i++) {
            states[i].StateMachine = this;
            if (states[i].NotifyAnimationEnd && !CompletedCallbackAnimations.Contains(states[i].StateAnimation)) {
                CompletedCallbackAnimations.Add(states[i].StateAnimation);
            }
        }
    }

	/// <summary>
	/// Fires AnimationEnd after five seconds unless StateChanged stops it first.
	/// </summary>
	public IEnumerator SafeGuardAnimationEnd() {
		yield return new WaitForSeconds(5);
		Animator.SetTrigger("AnimationEnd");
		Debug.Log("Animation End set");
		SafeGuardCoroutine = null;
	}

	/// <summary>
	/// Only one runner exists at a time, because the field is checked before a start and cleared
	/// when the queue drains.
	/// </summary>
	public IEnumerator AnimationEndQueueController(){
		while (AnimationEndQueue.Count > 0) {
			AnimationEndQueue.Dequeue();
			Animator.SetTrigger("AnimationEnd");
			if (AnimationEndQueue.Count == 0 && SafeGuardCoroutine != null) {
				StopCoroutine(SafeGuardCoroutine);
			}
			Debug.Log("Animation End set");
			yield return new WaitForSeconds(3);
		}
		AnimationEndCoroutine = null;
	}
}
