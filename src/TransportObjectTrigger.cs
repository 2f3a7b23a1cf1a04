/*
 * Moves every object in Loadout once a configured condition happens while something is inside the
 * child area, and can undo the move on respawn. An area event arms the condition by subscribing to
 * its event, and ConditionMeet then runs an optional tag check. DelayTransfer does the delay and
 * fade and calls TransferObjects. The moved state and object positions take part in level save and
 * load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Com.LuisPedroFonseca.ProCamera2D;

public class TransportObjectTrigger : SystemHubBase, ISerializeLevelObject {

	/// <summary>
	/// Point moves an object to TargetPosition; Player puts it one unit above the player's current
	/// position.
	/// </summary>
	public enum TransportType { Point, Player };

	[Serializable]
	public class ObjectTransfer
	{
		public Transform Object;
		public TransportType TType;

		[ReadOnlyAttribute]
		public Vector3 OriginalPosition;

		public Vector3 TargetPosition;

		/// <summary>
		/// Together with ReturnOnCheckRespawn, also decides in Start whether OriginalPosition is recorded.
		/// </summary>
		public bool ReturnOnRespawn=true;
		/// <summary>
		/// ReturnOnCheckRespawn applies to checkpoint respawns and ReturnOnRespawn to all other
		/// respawns.
		/// </summary>
		public bool ReturnOnCheckRespawn=true;
	}

	[HideInInspector]
	public NextLevelTrigger.TriggerType TriggerTransportCondition;

	[HideInInspector]
	public float TransferDelay;

	[HideInInspector]
	public bool UseTagCondition;

	[HideInInspector]
	public List<string> ConditionTags;

	[HideInInspector]
	public List<ObjectTransfer> Loadout;

	[HeaderAttribute("Fading")]
	public bool FadeScreen;

	public float TimeFaded=1f;

	private bool SubscribedToTagChange=false;

	[ReadOnlyAttribute]
	public bool CheckpointTaken=false;

	[ReadOnlyAttribute]
	public bool ObjectsTransfered=false;

	[HideInInspector]
	public bool LoadoutFoldout;

	[ReadOnlyAttribute]
	public bool Entered=false;

	public string serializationTag;
	
	public string SerializationTag { get { return serializationTag; } }
	
	// Use this for initialization
	public override void Start () 
	{
		base.Start();

		for (int i=0;i<Loadout.Count;i++)
		{
			if (Loadout[i].ReturnOnRespawn || Loadout[i].ReturnOnCheckRespawn)
				Loadout[i].OriginalPosition=Loadout[i].Object.position;
		}
	}
	
	public void TransferObjects()
	{
		ObjectsTransfered=true;
		for (int i=0;i<Loadout.Count;i++)
		{
			if (Loadout[i].TType==TransportType.Point)
				Loadout[i].Object.position=Loadout[i].TargetPosition;
			else
				Loadout[i].Object.position=GameControl.Instance.Player.transform.position+(Vector3) Vector2.up;
		}
	}

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter);

		this.Subscribe<RespawnStartsEvent>(OnRespawn);

		this.Subscribe<CheckpointTakenEvent>(OnCheckpointTaken);


		// Only the OnInteract and OnCinematicEnd conditions forward their related events at setup.
		if (TriggerTransportCondition==NextLevelTrigger.TriggerType.OnInteract)
		{
			ForwardEvent<RegisterInteractableEvent>(this);
			ForwardEvent<InteractInfoQueryEvent>(this);
			ForwardEvent<UnregisterInteractableEvent>(this);
		}
		
		if (TriggerTransportCondition==NextLevelTrigger.TriggerType.OnCinematicEnd)
		{
			ForwardEvent<CinematicStartsEvent>(this);
			ForwardEvent<CinematicEndsEvent>(this);
		}
	}

	private void OnCheckpointTaken(EventContextBase context)
	{
		// A checkpoint taken before any move does not lock anything.
		if (ObjectsTransfered)
			CheckpointTaken=true;
	}

	private void OnRespawn(EventContextBase context)
	{
		if (CheckpointTaken)
			return;

		var cont=context as RespawnEventContext;

		for (int i=0;i<Loadout.Count;i++)
		{
			var trans=Loadout[i];
			// Example: a checkpoint respawn restores an object when its ReturnOnCheckRespawn is
			// set, whatever its ReturnOnRespawn says.
			if  ((trans.ReturnOnCheckRespawn && cont.CheckpointRespawn) || (Loadout[i].ReturnOnRespawn && !cont.CheckpointRespawn) )
 				Loadout[i].Object.position=Loadout[i].OriginalPosition;
		}

		// Cleared so that a checkpoint taken before the next move does not lock the objects.
		ObjectsTransfered=false;
	}

	void OnAreaEnter(EventContextBase context)
	{
		var cont=context as AreaEventContext;
		// Ignores an enter while already entered and an exit while not entered.
		if ((cont.IsEntering && Entered) || (!cont.IsEntering && !Entered))
			return;
		
		Entered=cont.IsEntering;
		
		switch (TriggerTransportCondition)
		{
			// Acts at once on enter; an exit does nothing for this condition.
			case NextLevelTrigger.TriggerType.AreaEnter: 
				if (cont.IsEntering)
					ConditionMeet(null); 
				break;

			// The condition event is heard only while the area is occupied, so a dialogue ending
			// elsewhere moves nothing.
			case NextLevelTrigger.TriggerType.DialogueEnd: 
				if (cont.IsEntering)
					this.Subscribe<DialogueEndsEvent>(ConditionMeet);
				else
					this.Unsubscribe<DialogueEndsEvent>(ConditionMeet);
			break;

			case NextLevelTrigger.TriggerType.BattleArenaEnd: 
				if (cont.IsEntering)		
					this.Subscribe<BattleArenaClearedEvent>(ConditionMeet);
				else
					this.Unsubscribe<BattleArenaClearedEvent>(ConditionMeet);
			break;

			case NextLevelTrigger.TriggerType.ObjectiveCompleted:
			if (cont.IsEntering)
					this.Subscribe<ObjectiveCompleteEvent>(ConditionMeet);
				else
					this.Unsubscribe<ObjectiveCompleteEvent>(ConditionMeet);
			break;

			case NextLevelTrigger.TriggerType.NoticeAccepted:
			if (cont.IsEntering)
				this.Subscribe<NoticeAcceptedEvent>(ConditionMeet);
			else
				this.Unsubscribe<NoticeAcceptedEvent>(ConditionMeet);
			break;

			
			case NextLevelTrigger.TriggerType.CutSceneFinished:
			if (cont.IsEntering)
				this.Subscribe<CutsceneEndsEvent>(ConditionMeet);
			else
				this.Unsubscribe<CutsceneEndsEvent>(ConditionMeet);
			break;

			case NextLevelTrigger.TriggerType.OnInteract:
			if (cont.IsEntering)		
				SubscribeAsChild<ButtonTriggerFiresEvent>(ConditionMeet);
			else
				UnsubscribeAsChild<ButtonTriggerFiresEvent>(ConditionMeet);
			break;
			
			case NextLevelTrigger.TriggerType.OnCinematicEnd: 
			if (cont.IsEntering)		
			{
				// While occupied, CinematicEndsEvent is taken as a child event instead of being
				// forwarded; ConditionMeet publishes it again so it still reaches others. Leaving
				// restores forwarding.
				StopForwardingEvent<CinematicEndsEvent>(this);
				SubscribeAsChild<CinematicEndsEvent>(ConditionMeet);
			}
			else
			{
				UnsubscribeAsChild<CinematicEndsEvent>(ConditionMeet);
				ForwardEvent<CinematicEndsEvent>(this);
			}

			break;
		}
	}

	void ConditionMeet(EventContextBase context)
	{
			if (TriggerTransportCondition==NextLevelTrigger.TriggerType.OnCinematicEnd)
				Notify<CinematicEndsEvent>(context);
		
			// Response is read straight after Notify returns, so only an answer given during that
			// call allows the move.
			if (UseTagCondition)
			{
				var cxt=new TagEventContext(this,ConditionTags);
				Notify<HasTagRequestEvent>(cxt);
				if (cxt.Response)
					StartCoroutine(DelayTransfer());
			}
		else
			StartCoroutine(DelayTransfer());
	}

	/// <summary>
	/// Waits TransferDelay on Timeline if it is positive. With FadeScreen it fades out and waits
	/// the exit duration, moves the objects, waits TimeFaded and fades back in.
	/// </summary>
	public IEnumerator DelayTransfer()
	{
		if (TransferDelay>0)
			yield return Timeline.WaitForSeconds(TransferDelay);

		if (FadeScreen)
		{
			ProCamera2DTransitionsFX.Instance.TransitionExit();
			yield return new WaitForSeconds(ProCamera2DTransitionsFX.Instance.DurationExit);
		}

		TransferObjects();
		
		if (FadeScreen)
		{	
			yield return new WaitForSeconds(TimeFaded);
			ProCamera2DTransitionsFX.Instance.TransitionEnter();
		}
	}

	public SerializationDataBase GetSerializationData()
	{
		var tr=new TransportObjectData(SerializationTag, this);
		
		return tr;
	}

	public void SetSerializedData(SerializationDataBase data)
	{
		// Restoring a moved state also sets CheckpointTaken, so respawns will not undo it.
		var d=data as TransportObjectData;
		ObjectsTransfered=d.Moved;
		if (ObjectsTransfered)
			CheckpointTaken=true;


		// Positions are applied by index, so Loadout must have at least ObjectCount entries in the
		// saved order.
		for (int i=0;i<d.ObjectCount;i++)
		{	
			Loadout[i].Object.transform.position=d.ObjectPositions[i];
		}
	}

	public void LoadSerializedData(ES2Reader reader)
	{
		// Reads a bool, an int count, then that many Vector3 positions, in that order.
		ObjectsTransfered=reader.Read<bool>();

		int olCount=reader.Read<int>();

		for (int i=0;i<olCount;i++)
		{
			Loadout[i].Object.position=reader.Read<Vector3>();
		}

		if (ObjectsTransfered)
			CheckpointTaken=true;
	}

	public void OnLevelLoaded ()
	{
	}
}
