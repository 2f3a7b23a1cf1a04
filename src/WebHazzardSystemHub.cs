/*
 * Runs a web hazard as a state machine that drives a Spine skeleton animation. When a player
 * enters the trigger, the web catches them and shows a mash indicator. The player breaks free
 * after KeyPressCount InputBreakFreeEvent presses, and each press is taken back after TimeToReset
 * seconds. An enemy entering the trigger breaks the web at once. Animation completion moves impact
 * and caught states back to the looping idle clip and turns breaking into broken, and a respawn
 * restores the web unless it was triggered and a checkpoint was then taken.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;
using TMPro;

public class WebHazzardSystemHub : SystemHubBase
{
	public enum WebState
	{
		WebIdle,
		WebImpact,
		WebCaught,
		BreakingWeb,
		WebBroken
	}

	[System.Serializable]
	public class AnimationState
	{
		public WebState StateName;
		public string AnimationName;
	}

	/// <summary>
	/// Each state property returns the first entry in States with that StateName, or null. Callers
	/// such as Start use the result directly, so States needs every state that is played.
	/// </summary>
	public AnimationState WebIdle
	{
		get
		{
			for (int i = 0; i < States.Count; i++)
			{
				if (States[i].StateName == WebState.WebIdle)
				{
					return States[i];
				}
			}
			Debug.Log("Web is missing a state WebIdle");
			return null;
		}
	}
	public AnimationState WebImpact
	{
		get
		{
			for (int i = 0; i < States.Count; i++)
			{
				if (States[i].StateName == WebState.WebImpact)
				{
					return States[i];
				}
			}
			Debug.Log("Web is missing a state WebImpact");
			return null;
		}
	}
	public AnimationState WebCaught
	{
		get
		{
			for (int i = 0; i < States.Count; i++)
			{
				if (States[i].StateName == WebState.WebCaught)
				{
					return States[i];
				}
			}
			Debug.Log("Web is missing a state WebCaught");
			return null;
		}
	}
	public AnimationState BreakingWeb
	{
		get
		{
			for (int i = 0; i < States.Count; i++)
			{
				if (States[i].StateName == WebState.BreakingWeb)
				{
					return States[i];
				}
			}
			Debug.Log("Web is missing a state BreakingWeb");
			return null;
		}
	}
	public AnimationState WebBroken
	{
		get
		{
			for (int i = 0; i < States.Count; i++)
			{
				if (States[i].StateName == WebState.WebBroken)
				{
					return States[i];
				}
			}
			Debug.Log("Web is missing a state WebBroken");
			return null;
		}
	}

	public BoxCollider2D WebTrigger;
	public SkeletonAnimation Animation;
	public Vector2 Offset;
    public List<AnimationState> States;
	[ReadOnly]
	public AnimationState CurrentState;
	public MashProgressIndicator ButtonMashPrefab;
	MashProgressIndicator ButtonMashInstance;


	public int KeyPressCount = 10;
	[ReadOnly]
	public int ClickCount = 0;
	public float TimeToReset = 5;
	[ReadOnly]
	public bool Triggered = false;
	[ReadOnly]
	public bool CheckpointTaken = false;



	public override void Start()
	{
		base.Start();
		Animation.AnimationState.Complete += AnimationComplete;
		CurrentState = WebIdle;
		Animation.AnimationState.SetAnimation(0, CurrentState.AnimationName, true);
    }

	//Specific stuff
	void AnimationComplete(TrackEntry trackEntry)
	{
		// Completion of an entry on any track lands here. States with no case here, such as idle
		// and broken, ignore it.
		switch (CurrentState.StateName)
		{

			case WebState.WebImpact:
			case WebState.WebCaught:
				{
					// The state becomes WebCaught, but the looping idle clip is played.
					CurrentState = WebCaught;
					Animation.AnimationState.SetAnimation(0, WebIdle.AnimationName, true);
				}
				break;
			case WebState.BreakingWeb:
				{
					CurrentState = WebBroken;
					Animation.AnimationState.SetAnimation(0, CurrentState.AnimationName, true);
				}
				break;

		}
	}


	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);
		Subscribe<RespawnStartsEvent>(OnRespawn);
		Subscribe<CheckpointTakenEvent>(OnCheckpoint);
	}

	void OnCheckpoint(EventContextBase context)
	{
		// Marks a checkpoint only after the web has been triggered. Triggered is never cleared.
		if (Triggered == true)
		{
			CheckpointTaken = true;
		}
    }

	void OnRespawn(EventContextBase context)
	{
		RespawnEventContext rc = context as RespawnEventContext;
		//Reset web state if not yet touched or the last checkpoint was taken
		if (Triggered == false || CheckpointTaken == false)
		{
			CurrentState = WebIdle;
			Animation.AnimationState.SetAnimation(0, CurrentState.AnimationName, true);
			WebTrigger.gameObject.SetActive(true);
			ClickCount = 0;
			if (ButtonMashInstance != null)
			{
				// Cancels pending RemoveAfterTime coroutines before the indicator they update is
				// destroyed.
				StopAllCoroutines();
				Destroy(ButtonMashInstance.gameObject);
				ButtonMashInstance = null;
				Unsubscribe<InputBreakFreeEvent>(OnInteractClick);
			}
		}
	}

	void OnAreaEnter(EventContextBase context)
	{
		AreaEventContext areaContext = context as AreaEventContext;

		//Player brushed against the web
		if(areaContext.ObjectCollider.tag == "Player")
		{
			Triggered = true;
			CurrentState = WebImpact;
			Animation.AnimationState.SetAnimation(0, CurrentState.AnimationName, false);

			// Presses are handled only while the player is caught. BreakFree and OnRespawn
			// unsubscribe.
			Subscribe<InputBreakFreeEvent>(OnInteractClick);

            // The same point, the web's position plus Offset, is sent in the event and used to
            // place the indicator.
            Vector2 pos = (Vector2)transform.position + Offset;
			Notify<PlayerCaughtInWebEvent>(new WebCaughtEventContext(this, pos));

            CreateButtonMash(pos);
        }
		//The enemy traversed (may have passed by)
		else if (areaContext.ObjectCollider.tag == "Enemy")
		{
			Triggered = true;
			CurrentState = BreakingWeb;
			Animation.AnimationState.SetAnimation(0, CurrentState.AnimationName, false);

			//Deactivate collider so that no further Enemies are caught
			WebTrigger.gameObject.SetActive(false);
		}
	}

	//Mashing
	void OnInteractClick(EventContextBase context)
	{
		// Each press starts its own decrement timer, so ClickCount counts presses made in the last
		// TimeToReset seconds. With 10 and 5, ten presses within five seconds break the web.
		ClickCount++;
        StartCoroutine(RemoveAfterTime());
		ButtonMashInstance.SetProgress(ClickCount);

		if (ClickCount >= KeyPressCount)
		{
			BreakFree();
		}
		else
		{
            Notify<PlayerBreakingFreeEvent>(new EventContextBase(this));
            CurrentState = WebCaught;
			Animation.AnimationState.SetAnimation(0, WebCaught.AnimationName, false);
		}
	}

	public void CreateButtonMash(Vector2 pos)
	{
		ButtonMashInstance = Instantiate(ButtonMashPrefab, pos, Quaternion.identity, MasksHolder.Instance.DynamicObjectsParent.transform);
	}

	public void BreakFree()
	{
        // Cancels pending decrements so they cannot lower ClickCount after the break.
        StopAllCoroutines();
        if (ButtonMashInstance != null)
		{
			Destroy(ButtonMashInstance.gameObject);
		}


        Unsubscribe<InputBreakFreeEvent>(OnInteractClick);


        Notify<PlayerWebBreakFreeEvent>(new EventContextBase(this));
        CurrentState = BreakingWeb;
        Animation.AnimationState.SetAnimation(0, CurrentState.AnimationName, false);
		// The player cannot be caught again until a respawn reactivates the trigger.
		WebTrigger.gameObject.SetActive(false);
    }

	//Remove clicks after 5 seconds
    public IEnumerator RemoveAfterTime()
    {
        // The wait is measured through Timeline.
        yield return Timeline.WaitForSeconds(TimeToReset);
		ClickCount--;
        ButtonMashInstance.SetProgress(ClickCount);
    }
}
