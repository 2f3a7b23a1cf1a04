/*
 * Moves a platform along a polyline of Points by turning each consecutive pair into a segment,
 * then stepping the transform once per fixed update in a coroutine chosen by PType. NoLoop runs
 * forward once and stops, and PingPong runs back and forth. EventControlled waits for a start
 * event, travels forward, holds at the end until a stop event, and then travels back to the first
 * point. CurrentInstruction indexes the active segment and is shared by the coroutines, the
 * respawn handler and the enable/disable handlers. When a StickingScript is set, each step records
 * stuck objects' offsets before moving, and UpdateStickeez records them while no movement
 * coroutine runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class MovingPlatformSystemHub : SystemHubBase
{
	public MovingPlatformSystemHub.PlatformType PType;
	public int CurrentInstruction;
	public string serializationTag;
	/// <summary>
	/// This is the segment currently being followed. Reading it needs CurrentInstruction to be
	/// inside Instructions, or the list indexer throws.
	/// </summary>
	private UniversalObjectMover.Instruction Instruct
	{
		get
		{
			return this.Instructions[this.CurrentInstruction];
		}
	}
	public string SerializationTag
	{
		get
		{
			return this.serializationTag;
		}
	}
	public override void Start()
	{
		// Instructions are built before KickStart because each movement coroutine reads Instruct
		// on its first step. Initialized is set last, so OnEnable does nothing until Start has run
		// once.
		base.Start();
		this.CreateInstructions();
		this.KickStart();
		if (this.StickingScript != null)
		{
			base.StartCoroutine(this.UpdateStickeez());
		}
		this.Initialized = true;
	}
	public override void OnDisable()
	{
		base.OnDisable();
		// Stopping all coroutines also ends UpdateStickeez, which is why OnEnable starts it again.
		base.StopAllCoroutines();
		this.CurrentInstruction = 0;
	}
	public override void OnEnable()
	{
		base.OnEnable();
		if (!this.Initialized)
		{
			return;
		}
		// After a re-enable the path is rebuilt from the current Points, and the platform jumps
		// back to the first segment's origin before moving again.
		this.CurrentInstruction = 0;
		this.CreateInstructions();
		base.transform.position = this.Instruct.Origin;
		this.KickStart();
		if (this.StickingScript != null)
		{
			base.StartCoroutine(this.UpdateStickeez());
		}
	}
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		// Only event-controlled platforms listen for start and stop events and forward interaction
		// events; every type listens for respawn.
		if (this.PType == MovingPlatformSystemHub.PlatformType.EventControlled)
		{
			this.Subscribe<StartMoverEvent>(new EventManager.Subscriber(this.OnStartMovement), false);
			this.SubscribeAsChild<StartMoverEvent>(new EventManager.Subscriber(this.OnStartMovement), this, false);
			this.Subscribe<StopMoverEvent>(new EventManager.Subscriber(this.OnMovementStop), false);
			this.SubscribeAsChild<StopMoverEvent>(new EventManager.Subscriber(this.OnMovementStop), this, false);
			this.ForwardEvent<RegisterInteractableEvent>(this, false);
			this.ForwardEvent<InteractInfoQueryEvent>(this, false);
			this.ForwardEvent<UnregisterInteractableEvent>(this, false);
		}
		this.Subscribe<RespawnStartsEvent>(new EventManager.Subscriber(this.OnRespawn), false);
	}
	/// <summary>
	/// NoLoop platforms return to the first point and run their course again. EventControlled ones
	/// return to the first point and wait for the next start event. Other types are left where they
	/// are.
	/// </summary>
	private void OnRespawn(EventContextBase context)
	{
		if (this.PType == MovingPlatformSystemHub.PlatformType.NoLoop)
		{
			if (this.MovementCoroutine != null)
			{
				base.StopCoroutine(this.MovementCoroutine);
			}
			this.CurrentInstruction = 0;
			base.transform.position = this.Points[0].Position;
			this.MovementCoroutine = base.StartCoroutine(this.MoveNoLoop());
		}
		else if (this.PType == MovingPlatformSystemHub.PlatformType.EventControlled)
		{
			if (this.MovementCoroutine != null)
			{
				base.StopCoroutine(this.MovementCoroutine);
			}
			this.CurrentInstruction = 0;
			base.transform.position = this.Points[0].Position;
		}
	}
	/// <summary>
	/// This only clears Running. MoveWinch sees that at its next loop check and begins the return
	/// trip, so the coroutine itself keeps going.
	/// </summary>
	private void OnMovementStop(EventContextBase context)
	{
		this.Running = false;
		this.Notify<RefreshInteractibleDisplayEvent>(new EventContextBase(this), false);
	}
	private void OnStartMovement(EventContextBase context)
	{
		// Stopping the previous run first keeps two coroutines from moving the transform at once.
		// A start during a return trip resumes going forward from the current segment.
		if (this.MovementCoroutine != null)
		{
			base.StopCoroutine(this.MovementCoroutine);
		}
		this.Running = true;
		this.MovementCoroutine = base.StartCoroutine(this.MoveWinch());
	}
	public void KickStart()
	{
		// Only NoLoop and PingPong start moving on their own here. EventControlled waits for
		// OnStartMovement, and Cycled gets no coroutine.
		switch (this.PType)
		{
		case MovingPlatformSystemHub.PlatformType.NoLoop:
			this.MovementCoroutine = base.StartCoroutine(this.MoveNoLoop());
			break;
		case MovingPlatformSystemHub.PlatformType.PingPong:
			this.MovementCoroutine = base.StartCoroutine(this.MovePingPong());
			break;
		}
	}
	public void CreateInstructions()
	{
		// With fewer than two points, the existing Instructions list is kept; it starts out empty.
		if (this.Points.Count < 2)
		{
			return;
		}
		this.Instructions = new List<UniversalObjectMover.Instruction>();
		UniversalObjectMover.PathPoint pathPoint = this.Points[0];
		for (int i = 1; i < this.Points.Count; i++)
		{
			// Segment i runs from point i to point i+1, taking its speeds from those two points.
			// For example, points A, B and C give the segments A→B and B→C.
			this.Instructions.Add(new UniversalObjectMover.Instruction(pathPoint.Position, this.Points[i].Position, pathPoint.TargetSpeed, this.Points[i].TargetSpeed));
			pathPoint = this.Points[i];
		}
	}
	public int GetClosestPoint()
	{
		// Only points closer than 1000 units can be chosen; if none is, -1 is returned. On a tie,
		// the lower index is kept.
		float closestDistance = 1000f;
		int result = -1;
		for (int i = 0; i < this.Points.Count; i++)
		{
			Vector2 vector = this.Points[i].Position - (Vector2)base.transform.position;
			if (vector.magnitude < closestDistance)
			{
				closestDistance = vector.magnitude;
				result = i;
			}
		}
		return result;
	}
	public SerializationDataBase GetSerializationData()
	{
		return null;
	}
	public IEnumerator UpdateStickeez()
	{
		while (true)
		{
			// While a movement coroutine is active, that coroutine records the offsets itself, so
			// this covers only idle periods.
			if (this.MovementCoroutine == null)
			{
				this.StickingScript.UpdateObjectRelatives();
			}
			yield return new WaitForFixedUpdate();
		}
	}
	public IEnumerator MoveWinch()
	{
		// In the forward phase, each skeleton plays its positive animation while the platform
		// follows the segments, as long as Running stays true.
		for (int i = 0; i < this.MoveAnimations.Count; i++)
		{
			this.MoveAnimations[i].Skeleton.AnimationState.SetAnimation(0, this.MoveAnimations[i].PositiveAnimation, true);
		}
		bool top = false;
		while (this.Running)
		{
			if (this.CurrentInstruction < this.Instructions.Count)
			{
				// A parameter above 1 means the platform has passed the segment's end, so it moves
				// on to the next segment. Past the last one, the continue drops into the wait at
				// the end of the path.
				if (this.Instruct.GetParameter(base.transform.position) > 1f)
				{
					this.CurrentInstruction++;
					if (this.CurrentInstruction >= this.Instructions.Count)
					{
						continue;
					}
				}
				if (this.StickingScript != null)
				{
					this.StickingScript.UpdateObjectRelatives();
				}
				Vector2 vector = this.Instruct.Delta(base.transform.position) * Timeline.fixedDeltaTime;
				this.MovementDirection = vector.normalized;
				// Each wheel's z angle grows by TurnSpeed degrees per second of fixed time.
				for (int j = 0; j < this.Wheels.Count; j++)
				{
					Quaternion rotation = this.Wheels[j].Wheel.rotation;
					this.Wheels[j].Wheel.rotation = Quaternion.Euler(rotation.eulerAngles.x, rotation.eulerAngles.y, rotation.eulerAngles.z + this.Wheels[j].TurnSpeed * Timeline.fixedDeltaTime);
				}
				base.transform.position = (Vector2)base.transform.position + vector;
				yield return new WaitForFixedUpdate();
				continue;
			}
			// At the end of the path the platform holds still, switching to idle once, until
			// Running is cleared.
			if (!top)
			{
				top = true;
				for (int k = 0; k < this.MoveAnimations.Count; k++)
				{
					this.MoveAnimations[k].Skeleton.AnimationState.SetAnimation(0, this.MoveAnimations[k].IdleAnimation, true);
				}
			}
			yield return new WaitForFixedUpdate();
		}
		// If the forward trip finished, the last segment becomes current so the platform can
		// retrace the path from there.
		if (this.CurrentInstruction >= this.Instructions.Count)
		{
			this.CurrentInstruction = this.Instructions.Count - 1;
		}
		for (int l = 0; l < this.MoveAnimations.Count; l++)
		{
			this.MoveAnimations[l].Skeleton.AnimationState.SetAnimation(0, this.MoveAnimations[l].NegativeAnimation, true);
		}
		for (;;)
		{
			// A parameter of 0 or less means the platform is back at or behind the segment's
			// start, so the previous segment is taken. Going past the first segment ends the trip,
			// and each step applies the segment's Delta with its sign flipped.
			if (this.Instruct.GetParameter(base.transform.position) <= 0f)
			{
				this.CurrentInstruction--;
			}
			if (this.CurrentInstruction < 0)
			{
				break;
			}
			if (this.StickingScript != null)
			{
				this.StickingScript.UpdateObjectRelatives();
			}
			Vector2 delta = this.Instruct.Delta(base.transform.position) * Timeline.fixedDeltaTime;
			this.MovementDirection = -delta.normalized;
			for (int m = 0; m < this.Wheels.Count; m++)
			{
				Quaternion rotation2 = this.Wheels[m].Wheel.rotation;
				this.Wheels[m].Wheel.rotation = Quaternion.Euler(rotation2.eulerAngles.x, rotation2.eulerAngles.y, rotation2.eulerAngles.z - this.Wheels[m].TurnSpeed * Timeline.fixedDeltaTime);
			}
			base.transform.position = (Vector2)base.transform.position - delta;
			yield return new WaitForFixedUpdate();
		}
		// Once it is back at the start, the winch resets to the first segment and clears
		// MovementCoroutine, so UpdateStickeez resumes recording offsets.
		this.CurrentInstruction = 0;
		for (int n = 0; n < this.MoveAnimations.Count; n++)
		{
			this.MoveAnimations[n].Skeleton.AnimationState.SetAnimation(0, this.MoveAnimations[n].IdleAnimation, true);
		}
		this.MovementCoroutine = null;
		yield break;
	}
	public IEnumerator MovePingPong()
	{
		// The platform follows segments forward until it passes the last one, then replays the
		// same segments backward until it passes the first one. Turning points yield no frame, so
		// the switch and the first step in the new direction share a single tick.
		this.Running = true;
		bool up = true;
		while (this.Running)
		{
			float parameter = this.Instruct.GetParameter(base.transform.position);
			if (up)
			{
				if (parameter > 1f)
				{
					this.CurrentInstruction++;
				}
				if (this.CurrentInstruction >= this.Instructions.Count)
				{
					up = false;
					this.CurrentInstruction = this.Instructions.Count - 1;
				}
				else
				{
					if (this.StickingScript != null)
					{
						this.StickingScript.UpdateObjectRelatives();
					}
					Vector2 vector = this.Instruct.Delta(base.transform.position) * Timeline.fixedDeltaTime;
					this.MovementDirection = vector.normalized;
					base.transform.position = (Vector2)base.transform.position + vector;
					yield return new WaitForFixedUpdate();
				}
			}
			else
			{
				if (parameter <= 0f)
				{
					this.CurrentInstruction--;
				}
				if (this.CurrentInstruction < 0)
				{
					up = true;
					this.CurrentInstruction = 0;
				}
				else
				{
					if (this.StickingScript != null)
					{
						this.StickingScript.UpdateObjectRelatives();
					}
					Vector2 delta = this.Instruct.Delta(base.transform.position) * Timeline.fixedDeltaTime;
					this.MovementDirection = -delta.normalized;
					base.transform.position = (Vector2)base.transform.position - delta;
					yield return new WaitForFixedUpdate();
				}
			}
		}
		this.MovementCoroutine = null;
		yield break;
	}
	public IEnumerator MoveNoLoop()
	{
		// The platform follows the segments forward once. After it passes the last segment's end,
		// Running is cleared and the coroutine ends.
		this.Running = true;
		while (this.Running)
		{
			float param = this.Instruct.GetParameter(base.transform.position);
			if (param > 1f)
			{
				this.CurrentInstruction++;
			}
			if (this.CurrentInstruction >= this.Instructions.Count)
			{
				this.Running = false;
			}
			else
			{
				if (this.StickingScript != null)
				{
					this.StickingScript.UpdateObjectRelatives();
				}
				Vector2 delta = this.Instruct.Delta(base.transform.position) * Timeline.fixedDeltaTime;
				this.MovementDirection = delta.normalized;
				base.transform.position = (Vector2)base.transform.position + delta;
				yield return new WaitForFixedUpdate();
			}
		}
		this.MovementCoroutine = null;
		yield break;
	}
	public IEnumerator MoveCycles()
	{
		// This walks forward once, step for step the same as MoveNoLoop.
		this.Running = true;
		while (this.Running)
		{
			float param = this.Instruct.GetParameter(base.transform.position);
			if (param > 1f)
			{
				this.CurrentInstruction++;
			}
			if (this.CurrentInstruction >= this.Instructions.Count)
			{
				this.Running = false;
			}
			else
			{
				if (this.StickingScript != null)
				{
					this.StickingScript.UpdateObjectRelatives();
				}
				Vector2 delta = this.Instruct.Delta(base.transform.position) * Timeline.fixedDeltaTime;
				this.MovementDirection = delta.normalized;
				base.transform.position = (Vector2)base.transform.position + delta;
				yield return new WaitForFixedUpdate();
			}
		}
		this.MovementCoroutine = null;
		yield break;
	}
	private bool Running;
	/// <summary>
	/// This holds the active movement coroutine and is null while idle, which is what
	/// UpdateStickeez checks.
	/// </summary>
	private Coroutine MovementCoroutine;
	public List<UniversalObjectMover.PathPoint> Points = new List<UniversalObjectMover.PathPoint>();
	private List<UniversalObjectMover.Instruction> Instructions = new List<UniversalObjectMover.Instruction>();
	public ObjectPlatformSticking StickingScript;
	public bool PathPointsFold;
	public bool ComponentsFold;
	public bool AnimationsFold;
	public bool WheelsFold;
	public Vector2 MovementDirection;
	public List<MovingPlatformSystemHub.TurningWheel> Wheels;
	public List<MovingPlatformSystemHub.MovingAnimation> MoveAnimations;
	private bool Initialized;
	public enum PlatformType
	{
		NoLoop,
		PingPong,
		EventControlled,
		Cycled
	}
	[Serializable]
	public class TurningWheel
	{
		public Transform Wheel;
		public float TurnSpeed;
		public TurningWheel(MovingPlatformSystemHub.TurningWheel original)
		{
			// A null original leaves Wheel null and TurnSpeed at 0.
			if (original != null)
			{
				this.Wheel = original.Wheel;
				this.TurnSpeed = original.TurnSpeed;
			}
		}
	}
	[Serializable]
	public class MovingAnimation
	{
		public SkeletonAnimation Skeleton;
		public string IdleAnimation;
		public string PositiveAnimation;
		public string NegativeAnimation;
		public MovingAnimation(MovingPlatformSystemHub.MovingAnimation original)
		{
			// A null original leaves all four fields null.
			if (original != null)
			{
				this.Skeleton = original.Skeleton;
				this.IdleAnimation = original.IdleAnimation;
				this.PositiveAnimation = original.PositiveAnimation;
				this.NegativeAnimation = original.NegativeAnimation;
			}
		}
	}
}
