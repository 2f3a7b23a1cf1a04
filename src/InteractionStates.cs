using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

/// <summary>
/// Base for objects that step through a list of states on each received trigger; subclasses fill
/// parentStates in their own Start after base.Start runs.
/// </summary>
public class InteractionStates : MyBehaviour, ITriggerReceiver
{
    /// <summary> LoopAgainFromStart - cycle will start from beginning, eg. from 0 to 4. </summary>
    /// <summary> LoopBackFromEnd - cycle will go ping pong, until eg. forth 0-4 and back 4-0. </summary>
    public enum LoopingModes { LoopAgainFromStart, LoopBackFromEnd }

    /// <summary> In which state is this receiver currently in? </summary>
    [Tooltip("In which state is this receiver currently in?")]
    [ReadOnly] public int currentState = 0;
    /// <summary> Max allowed number of passes; zero means infinite number of passes </summary>
    [Tooltip("Max allowed number of passes; zero means infinite number of passes")]
    public int noOfLoopingPasses = 0;
    /// <summary> Whether the state changing shall loop back from start, or right from the end </summary>
    [Tooltip("Whether the state changing shall loop back from start, or right from the end")]
    public LoopingModes loopingMode;
    /// <summary> List of states (now only with visuals, therefore sprites). </summary>
    /// <summary> Simulates virtuality, since in the editor we can have lists of structs without any problems. </summary>
    [System.Serializable]
    public struct State
    {
        public Sprite StateSprite;
        public string TransitionToAnimationName;
        public string IdleAnimationName;
        public string IdleHighlightAnimationName;
        public int InteractionType;
    }
    /// <summary> 
    /// These are the states that will be cycled through. Simulating virtuality. 
    /// </summary>
    [HideInInspector, Tooltip("These are the states that will be cycled through. Simulating virtuality.")]
    public List<State> parentStates;

    /// <summary> Just the sprite renderer for this object </summary>
    [Tooltip("Just the sprite renderer for this object")]
    protected SpriteRenderer spriteRenderer;
    /// <summary> Skeleton Animation if any is being used. </summary>
    [Tooltip("Skeleton Animation if any is being used.")]
    public SkeletonAnimation SpineAnimation;

    /// <summary> Internal counter of passes (how many whole loops have there been)</summary>
    [Tooltip("Internal counter of passes (how many whole loops have there been)")]
    protected int passes = 0;
    /// <summary> Whether the next state should be the next element of the 'states' array, or the previous element of the array </summary>
    [Tooltip("Whether the next state should be the next element of the 'states' array, or the previous element of the array")]
    protected int stateChangeDirection = 1;

    /// <summary>
    /// Set only while a non-looping transition animation plays, so the next Spine completion
    /// switches to the state's looping idle.
    /// </summary>
    private bool Transition;

	public override void Start ()
	{
        base.Start();

        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // If there is a spine animation set on this object, subscribe for animation complete.
        if (SpineAnimation != null)
        {
            // The handler is never removed here, so it stays attached to this AnimationState for
            // the object's lifetime.
            SpineAnimation.AnimationState.Complete += AnimationComplete;
        }
    }

    void AnimationComplete(TrackEntry trackEntry)
    {
        // Looping idle animations also raise Complete at the end of every loop; without this flag
        // each loop would restart the idle.
        if(Transition)
        {
            // Uses currentState at completion time, so if the state changed again mid-transition
            // the idle of the newer state is shown.
            SpineAnimation.AnimationState.SetAnimation(0, parentStates[currentState].IdleAnimationName, true);
            Transition = false;
        }
    }

    /// <summary> Go to the next state. A state is basically just a collection of all the given settings for the object at that given point </summary>
    public void NextState()
    {
        // Check if we have reached our limited number of passes
        if (noOfLoopingPasses > 0 && passes >= noOfLoopingPasses) return;

        // Step forth or back, depending on what direction we are going
        currentState += stateChangeDirection;

        // If we have reached the end of the state list, start from the first again
        if (currentState > parentStates.Count - 1 || currentState < 0)
        {
            // Increment our number of passes
            passes++;
            // Check if we have reached our limited number of passes
            if (noOfLoopingPasses > 0 && passes >= noOfLoopingPasses)
            {
                currentState -= stateChangeDirection;
                return;
            }

            // Based on what we have set the looping mode to, behave differently now
            switch (loopingMode)
            {
                // Start over from the beginning
                case LoopingModes.LoopAgainFromStart:
                    // Reset direction too, in case the mode was switched from ping-pong while
                    // heading backwards.
                    stateChangeDirection = 1;
                    currentState = 0;
                    break;
                // Start heading back the other way, and rather increment by 2 instead of setting to zero,
                // because we know we are at the end already
                case LoopingModes.LoopBackFromEnd:
                    // Ping-pong example with 5 states: stepping past 4 gives 5, direction flips to
                    // -1 and 5 + 2 * -1 = 3, so the end state is not repeated.
                    stateChangeDirection *= -1;
                    // With a single state this would land on -1 or 1, so it is clamped to the list.
                    currentState += 2 * stateChangeDirection;
                    currentState = Mathf.Clamp(currentState, 0, parentStates.Count - 1);
                    break;
                // Loop back to start by default
                default:
                    // Only reachable if loopingMode holds a value outside the enum.
                    currentState = 0;
                    break;
            }
        }

        // Carry out the actual state change
        StateChanged();
    }

    /// <summary> 
    /// Based on what state we are in
    ///  - change sprite
    /// Override this function to include parameters that are relevant to your project. WITH "base.StateChanged()" AS FIRST LINE. 
    /// </summary>
    public virtual void StateChanged()
    {
        // Change the currennt sprite, if we have assigned a sprite renderer
        if (spriteRenderer != null)
        {
            // Throws if parentStates is empty or currentState is outside it; NextState returns
            // before this when the pass limit is hit.
            spriteRenderer.sprite = parentStates[currentState].StateSprite;
        }
        // Change animation in case of using Spine animations
        if (SpineAnimation != null)
        {
            // An empty transition name means jump straight to the looping idle; a null name is not
            // treated as empty here.
            if (parentStates[currentState].TransitionToAnimationName == string.Empty)
            {
                SpineAnimation.AnimationState.SetAnimation(0, parentStates[currentState].IdleAnimationName, true);
            }
            else
            {
                // Flag must be set before SetAnimation so the completion handler sees it.
                Transition = true;
                SpineAnimation.AnimationState.SetAnimation(0, parentStates[currentState].TransitionToAnimationName, false);
            }
        }
    }

    /// <summary> 
    /// Reset to first state. 
    /// </summary>
    public virtual void ResetState(EventContextBase context)
    {
        // Passes and direction are not reset, so a limited object that reached its pass limit
        // stays stuck after a reset.
        currentState = 0;
        StateChanged();
    }

    public void receiveTrigger()
    {
        NextState();
    }
}
