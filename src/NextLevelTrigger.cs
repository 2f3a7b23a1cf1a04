/*
 * Loads the next level once the player meets the chosen condition. AreaEnter sends LoadLevelEvent
 * immediately on entry. The event-based types subscribe ConditionMeet to their event while the
 * player is inside the area and unsubscribe on exit, so the event counts only inside.
 * ConditionMeet drops that subscription and starts WaitBeforeLoad, which waits LoadDelay on the
 * Timeline clock before sending LoadLevelEvent. For OnInteract, the interactable registration and
 * query events are forwarded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NextLevelTrigger : SystemHubBase
{
	/// <summary> Types of triggering of loading new level </summary>
	public enum TriggerType { AreaEnter, DialogueEnd, BattleArenaEnd, ObjectiveCompleted, NoticeAccepted, CutSceneFinished, OnInteract, OnCinematicEnd };

    public float LoadDelay;
    public TriggerType LevelLoadCondition;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter, this);

        // Forwarding is decided once, at subscribe time, from the LevelLoadCondition set at that
        // moment.
        if(LevelLoadCondition == TriggerType.OnInteract)
        {
            this.ForwardEvent<RegisterInteractableEvent>(this);
            this.ForwardEvent<InteractInfoQueryEvent>(this);
            this.ForwardEvent<UnregisterInteractableEvent>(this);
        }
    }

	private void OnAreaEnter(EventContextBase context)
	{
        var eventContext = context as AreaEventContext;

        //Previously, I did not have this clause and
        //it was "fun" to discover, that object can enter
        //the trigger area - thanks PlatformEffector2D enables entering rigidbody objects.
        //AND, area events do not take layers into consideration, so we need
        //to check - has the player entered?
        Debug.Log("Object " + eventContext.ObjectCollider.name + " entered the trigger of type " + LevelLoadCondition.ToString() + " at " + eventContext.ObjectCollider.transform.position.ToString("0.00") + ". In meantime i am at " + transform.position.ToString("0.00"));
        // Only the player's hub gets past this point; entries and exits by any other object are
        // ignored.
        if (!(eventContext.ObjectSystemHub is PlayerSystemHub))
            return;

        // For example, with DialogueEnd: entering subscribes to DialogueEndsEvent, and a dialogue
        // ending then loads the level. If the player leaves first, the subscription is removed and
        // nothing loads.
        switch (LevelLoadCondition)
        {
            case TriggerType.AreaEnter:
                if (eventContext.IsEntering)
                    this.Notify<LoadLevelEvent>(new EventContextBase(this));
                break;
            case TriggerType.DialogueEnd:
                if (eventContext.IsEntering)
                    this.Subscribe<DialogueEndsEvent>(ConditionMeet);
                else
                    this.Unsubscribe<DialogueEndsEvent>(ConditionMeet);
                break;
            case TriggerType.BattleArenaEnd:
                if (eventContext.IsEntering)
                    this.Subscribe<BattleEndsEvent>(ConditionMeet);
                else
                    this.Unsubscribe<BattleEndsEvent>(ConditionMeet);
                break;
            case TriggerType.ObjectiveCompleted:
                if (eventContext.IsEntering)
                    this.Subscribe<ObjectiveCompleteEvent>(ConditionMeet);
                else
                    this.Unsubscribe<ObjectiveCompleteEvent>(ConditionMeet);
                break;
            case TriggerType.CutSceneFinished:
                if (eventContext.IsEntering)
                    this.Subscribe<CutsceneEndsEvent>(ConditionMeet);
                else
                    this.Unsubscribe<CutsceneEndsEvent>(ConditionMeet);
                break;
            case TriggerType.OnInteract:
                if (eventContext.IsEntering)
                    this.SubscribeAsChild<ButtonTriggerFiresEvent>(ConditionMeet, this);
                else
                    this.UnsubscribeAsChild<ButtonTriggerFiresEvent>(ConditionMeet, this);
                break;
        }

	}

	private void ConditionMeet(EventContextBase context)
	{
        Debug.Log("Condition of type " + LevelLoadCondition.ToString() + " was meet.");
        // Removes the event subscription so the same event cannot start a second load. The
        // OnInteract subscription is removed only by leaving the area.
        switch (LevelLoadCondition)
        {
            case TriggerType.DialogueEnd:
                this.Unsubscribe<DialogueEndsEvent>(ConditionMeet);
                break;
            case TriggerType.BattleArenaEnd:
                this.Unsubscribe<BattleEndsEvent>(ConditionMeet);
                break;
            case TriggerType.ObjectiveCompleted:
                this.Unsubscribe<ObjectiveCompleteEvent>(ConditionMeet);
                break;
            case TriggerType.CutSceneFinished:
                this.Unsubscribe<CutsceneEndsEvent>(ConditionMeet);
                break;
        }

        StartCoroutine(WaitBeforeLoad());
	}


    public IEnumerator WaitBeforeLoad()
    {
        // Wait for a while
        if(LoadDelay > 0f)
            yield return Timeline.WaitForSeconds(LoadDelay);
        Debug.Log("Ready to Load.");
        this.Notify<LoadLevelEvent>(new EventContextBase(this));
    }


}
