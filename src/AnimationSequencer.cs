/*
 * Plays a Spine skeleton's animations in named sequences on track 0, one animation after another.
 * When the last animation of a sequence completes, that sequence's transition rule decides what
 * follows: an immediate weighted pick, a pick after a random delay, or replaying until a signal
 * arrives. Start must run first, because it links each rule to its sequence and caches the weight
 * sums that NextSequence draws against. Signals come in as events; any that do not advance a
 * sequence at once are kept in RecievedSignals until CheckSignal consumes them.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;

public class AnimationSequencer : MyBehaviour {

    #region Structures
    
    [System.Serializable]
    public class Sequence
    {
        public string       Name;
        public int[]        AnimationIndices;
        public string[]     AnimationNames;

        /// <summary>
        /// -1 means the sequence has no rule. Start sets this to the index of the rule naming this
        /// sequence, and if two rules name the same sequence, the later one wins.
        /// </summary>
        public int          TransitionIndex = -1;
    }

    [System.Serializable]
    public class Condition
    {
        public int      SequenceIndex;
        public float    Weight;
    }

    public enum TransitionType
    {
        Immidiate,          // When one finishes immidaitely go to another
        Delayed,            // Pick one in [min, max] interval
        LoopUntilSignalAsynch,   // Keep looping checking every loop for signal
        LoopUntilSignalSynch     // Keep looping checking until specific signal
    }
    
    [System.Serializable]
    public class TransitionRule
    {
        public int              SequenceIndex;
        public TransitionType   TransType;

        public float            MinTime;            // Only for delayed
        public float            MaxTime;            // Only for delayed

        public int              TriggerSignal;      // Only for LoopUntilSignal
        public int              OutputSignal;       // When indicating vulnerability generate signal otherwise 0.

        /// <summary>
        /// Candidate next sequences. Each one is chosen with a probability of its Weight divided by
        /// SumWeight.
        /// </summary>
        public List<Condition>  TransitionConditions;

        /// <summary>
        /// Cached by SetSum in Start and used as the upper bound of the random draw in
        /// NextSequence, so weights changed later are not reflected until SetSum runs again.
        /// </summary>
        public float            SumWeight;

        /// <summary>
        /// Adds up all the weights; for example, weights 1 and 3 give 4.
        /// </summary>
        public void SetSum()
        {
            SumWeight = 0f;
            for (int i = 0; i < TransitionConditions.Count; ++i)
                SumWeight += TransitionConditions[i].Weight;
        }
    }
    #endregion

    #region Memebers

	   public SkeletonAnimation    SkeletonAnimationComponent;

       public int                  StartingSequence;

       public List<Sequence>       Sequences = new List<Sequence>();

       public List<TransitionRule> Transitions = new List<TransitionRule>();

       private Sequence            CurrentSequence;

       /// <summary>
       /// Holds signals that did not immediately advance a LoopUntilSignalSynch sequence.
       /// Duplicates are kept, and CheckSignal removes one matching entry per call.
       /// </summary>
       private List<int>           RecievedSignals = new List<int>();

       /// <summary>
       /// Position in CurrentSequence.AnimationNames. StartSequence resets it to 0 and each
       /// completion advances it.
       /// </summary>
       private int                 AnimationIndex;

       /// <summary>
       /// Set by LoopSequence and cleared only by StopPlaying.
       /// </summary>
       private bool                Loop;

       public bool                 PlayOnAwake = true;

       public bool                 DefaultFacingRight = false;

       /// <summary>
       /// Records that a pending delay was dropped by OnDisable, so that OnEnable starts a new one.
       /// </summary>
       private bool                Redelay  = false;

       private Coroutine           DelayCoroutine = null;

       public bool                 IsPlaying = false;
    #endregion

    #region Unity Callbacks

    public override void Start()
	{
        base.Start();
        for(int i = 0; i < Transitions.Count; ++i)
        {
            Sequences[Transitions[i].SequenceIndex].TransitionIndex = i;
            Transitions[i].SetSum();
        }

		if (SkeletonAnimationComponent == null)
            SkeletonAnimationComponent = GetComponent<SkeletonAnimation>();

		// Subscribed before the first StartSequence so the first completion is not missed.
		SkeletonAnimationComponent.state.Complete += AnimationComplete;

        if(PlayOnAwake)
        {
            CurrentSequence = Sequences[StartingSequence];
            StartSequence();
        }
	}
	

	public override void FixedUpdate()
	{
        base.FixedUpdate();
	}
    #endregion

    #region Callbacks

	/// <summary>
    /// Called when one of the animations has finished... 
	/// </summary>
	/// <param name="entry"></param>
	private void AnimationComplete(TrackEntry entry)
	{
        // After StopPlaying, completions are ignored until StartSequence sets IsPlaying again.
        if (!IsPlaying) return; 
        ++AnimationIndex;
        if (CurrentSequence == null)
            return;

		// With Loop set, StartSequence resets AnimationIndex to 0 on every completion, so the end
		// check below is not reached for a non-empty sequence, and the else branch plays
		// AnimationNames[0].
		if(Loop)
			StartSequence();
                 

        // A sequence that reaches this point needs a rule, because its TransitionIndex is used
        // directly as a list index.
        if(AnimationIndex >= CurrentSequence.AnimationNames.Length)
        {
            switch(Transitions[CurrentSequence.TransitionIndex].TransType)
            {
                case TransitionType.Immidiate:
                    NextSequence();
                    break;
                case TransitionType.Delayed:
                    DelayCoroutine = StartCoroutine(DelayNextSequence());
                    break;
                // Consumes a stored signal that matches TriggerSignal; if none matches, the whole
                // sequence replays from its first animation.
                case TransitionType.LoopUntilSignalAsynch:
                        if(CheckSignal(Transitions[CurrentSequence.TransitionIndex].TriggerSignal))
                            NextSequence();
                        else
                            StartSequence();
                    break;
                // Only replays the sequence; the advance comes from OnSignalRecieved when the
                // expected signal arrives.
                case TransitionType.LoopUntilSignalSynch:
                    StartSequence();
                    break;
            }
        }
        else
            SkeletonAnimationComponent.state.SetAnimation(0, CurrentSequence.AnimationNames[AnimationIndex], false);
	}

	/// <summary>
	/// A pending delay is stopped and remembered through Redelay rather than lost.
	/// </summary>
	public override void OnDisable()
	{
        base.OnDisable();
		if (DelayCoroutine != null)
		{
			StopAllCoroutines();
			DelayCoroutine = null;
			Redelay = true;
		}
	}

	/// <summary>
	/// The restarted delay draws a new random time rather than resuming the old one.
	/// </summary>
	public override void OnEnable()
	{
        base.OnEnable();
		if (Redelay)
		{
			DelayCoroutine = StartCoroutine(DelayNextSequence());
			Redelay = false;
		}
	}
#endregion

    #region Event_handlers
	protected override void SubscribeForEvents()
	{
        base.SubscribeForEvents();

		Subscribe<SequencerSignalEvent>(OnSignalRecieved);
		Subscribe<SetSequenceEvent>(OnSequenceSet);
	}

	/// <summary>
	/// A name that is not found is ignored. CancelDelay stops a pending delayed NextSequence from
	/// overriding the sequence chosen here.
	/// </summary>
	private void OnSequenceSet(EventContextBase context)
	{
		var sequenceEventContext = context as AnimationSequenceEventContext;
		var sequence = GetSequenceByName(sequenceEventContext.SequenceName);

		if (sequence != null)
		{
			CancelDelay();
			CurrentSequence = sequence;
			StartSequence();
		}
	}

	private void OnSignalRecieved(EventContextBase context)
	{if (context.Source == this)
            return;
        var eventContext = context as SequencerSignalEventContext;

		Debug.Log("Sequencer recieved signal " + eventContext.Signal);
		if(CurrentSequence.TransitionIndex >= 0 && Transitions[CurrentSequence.TransitionIndex].TransType == TransitionType.LoopUntilSignalSynch)
		{
			if (Transitions[CurrentSequence.TransitionIndex].TriggerSignal == eventContext.Signal)
			{
				Debug.Log("Signal hit expected target.");
				// StopPlaying clears Loop and the tracks. NextSequence then sets IsPlaying again
				// through StartSequence once a condition is picked.
				StopPlaying();
				NextSequence();
			}
			else
				RecievedSignals.Add(eventContext.Signal);
		}
		else
			RecievedSignals.Add(eventContext.Signal);
	}
    #endregion

    #region Class_Methods
    
	/// <summary>
	/// Needs a CurrentSequence with at least one animation name. The animation is played without
	/// looping, so it raises a completion.
	/// </summary>
	protected void StartSequence()
    {
        IsPlaying = true;
        AnimationIndex = 0;
		SkeletonAnimationComponent.state.SetAnimation(0, CurrentSequence.AnimationNames[AnimationIndex], false);
    }

    public void NextSequence() // Called by transition once first anim is done.. so basically we go through the said function.
    {
        if (CurrentSequence.TransitionIndex < 0)
            return;

		TransitionRule rule = Transitions[CurrentSequence.TransitionIndex];
        if(rule.OutputSignal != 0)
        {
            Notify<SequencerSignalEvent>(new SequencerSignalEventContext(this, rule.OutputSignal));
        }

        // The pick walks a draw in [0, SumWeight] down through the weights. For weights 1 and 3, a
        // draw of 2.5 becomes 1.5 and then -1.5, which picks the second sequence; a draw of 0.7
        // picks the first. With no conditions, nothing starts.
        float tmpSum = Random.Range(0, rule.SumWeight);
        for(int i = 0; i < rule.TransitionConditions.Count; ++i)
        {
            tmpSum -= rule.TransitionConditions[i].Weight;
            if(tmpSum <= 0)
            {
                CurrentSequence = Sequences[rule.TransitionConditions[i].SequenceIndex];
                StartSequence();
                break;
            }
        }
	}

	/// <summary>
	/// Names are matched ignoring case, and the first match wins. An unknown name changes nothing.
	/// </summary>
	public void PlaySequence(string name)
    {
		for (int i = 0; i < Sequences.Count; ++i)
		{
			if (string.Compare(Sequences[i].Name, name, true) == 0)
			{
				CancelDelay();
				CurrentSequence = Sequences[i];
				StartSequence();
                return;
			}
        }
	}

	private void CancelDelay()
	{
		if (DelayCoroutine != null)
		{
			StopCoroutine(DelayCoroutine);
			DelayCoroutine = null;
		}
		// Cleared as well, so that re-enabling the component does not revive a delay that has been
		// cancelled.
		Redelay = false;
	}

	public void StopPlaying()
	{
		Debug.Log("Sequencer stopped playing.");
        IsPlaying = false;
		Loop = false;
		SkeletonAnimationComponent.state.ClearTracks();
	}

	public void LoopSequence(string name)
    {
		// Loop stays set even when no sequence has the given name.
		Loop = true;
		PlaySequence(name);
	}
	
	public Sequence GetSequenceByName(string name)
	{
		for (int i = 0; i < Sequences.Count; ++i)
		{
			if (string.Compare(Sequences[i].Name, name, true) == 0)
				return Sequences[i];
			}
		return null;
		}

	/// <summary>
	/// Searches from the newest entry and removes only one occurrence; for example, [3,5,3] with
	/// sig 3 becomes [3,5].
	/// </summary>
	public bool CheckSignal(int sig)
    {
        for(int i = RecievedSignals.Count-1; i >= 0 ; --i)
        {
            if(sig == RecievedSignals[i])
            {
                RecievedSignals.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
#endregion

    #region Coroutine_controls
    public IEnumerator DelayNextSequence()
	{
		// The delay is drawn from MinTime to MaxTime of the current sequence's rule.
		// DelayCoroutine is cleared only after NextSequence has run.
		float time = Random.Range(
			Transitions[CurrentSequence.TransitionIndex].MinTime, 
			Transitions[CurrentSequence.TransitionIndex].MaxTime);

		yield return Timeline.WaitForSeconds(time); 
		
		NextSequence();
		DelayCoroutine = null;
	}
#endregion
}
