/*
 * Moves an object along a 2D path of points, turning each pair of neighbouring points into a
 * segment whose speed blends linearly from the first point's target speed to the second's.
 * CreateInstructions builds the segments, adding a closing segment in the loop modes, and one of
 * three coroutines moves the transform every fixed update. A coroutine moves to the next segment
 * through the shared CurrentInstruction index once the position passes a segment's end. "OnStart"
 * modes begin from OnEnable or Start, while "OnEvent" modes begin on StartMoverEvent and halt on
 * StopMoverEvent. OnDisable stops movement and resets the object to the first point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UniversalObjectMover : MyBehaviour
{
	[System.Serializable]
	public class PathPoint
	{
		public Vector2 Position;
		public float TargetSpeed;
	}

	public class Instruction
	{
		public Vector2 Direction;
		public Vector2 Origin;
		public float SpeedOrigin;
		public float SpeedDest;

		/// <summary>
		/// Direction keeps the full, non-normalized segment vector, so GetParameter gives 0 at pos1
		/// and 1 at pos2.
		/// </summary>
		public Instruction(Vector2 pos1, Vector2 pos2, float spd1, float spd2)
		{
            Direction = pos2 - pos1;
            Origin = pos1;
            SpeedOrigin = spd1;
            SpeedDest = spd2;
        }

		/// <summary>
		/// Measures progress on one axis only. For Origin (0,0) and Direction (4,2), normalized x
		/// is about 0.89, so x is used and (2,1) gives 0.5. Near-vertical segments use y instead,
		/// which keeps the division away from a near-zero x.
		/// </summary>
		public float GetParameter(Vector2 currentPos)
		{
			//If the movement is mostly on one direction, then use the complement direction to get the parameter
			if (Mathf.Abs(Direction.normalized.x) < 0.1)
			{
				return (currentPos.y - Origin.y) / Direction.y;
			}
			else
			{
				return (currentPos.x - Origin.x) / Direction.x;
			}
		}

		/// <summary>
		/// Returns a velocity per second along the segment; callers scale it by the fixed time
		/// step.
		/// </summary>
		public Vector2 Delta(Vector2 currentPos)
		{
			float spd = CurrentSpeed(currentPos);
			return Direction.normalized * spd;
		}

		/// <summary>
		/// Linear blend of the two speeds. With SpeedOrigin 2, SpeedDest 6 and par 0.25, this gives
		/// 0.25*6 + 0.75*2 = 3. par is not clamped, so just past the end the speed extrapolates
		/// beyond SpeedDest.
		/// </summary>
		public float CurrentSpeed(Vector2 currentPos)
		{
			float par = GetParameter(currentPos);
			return par * SpeedDest + (1 - par) * SpeedOrigin;
        }
	}

	public enum ActivationType
	{
		OnStartLoop,
		OnStartNoLoop,
		OnStartPingPong,
		OnEventLoop,
		OnEventNoLoop,
		OnEventPingPong
	}

	public List<PathPoint> Points;
	/// <summary>
	/// Rebuilt by CreateInstructions on every Start and OnEnable; it holds N-1 segments for N
	/// points, or N in the loop modes.
	/// </summary>
	private List<Instruction> Instructions = new List<Instruction>();
	public ActivationType AType;
	public bool Running = false;
	public Coroutine MoveCoroutine;
	public ObjectPlatformSticking StickingScript;

	/// <summary>
	/// Callers must keep CurrentInstruction inside Instructions, because an out-of-range index
	/// makes the List indexer throw.
	/// </summary>
	private Instruction Instruct
	{
		get 
		{ 
			return Instructions[CurrentInstruction]; 
		}
    }
	/// <summary>
	/// Shared by all three coroutines and kept across stop and restart, so movement resumes on the
	/// segment where it stopped.
	/// </summary>
	public int CurrentInstruction = 0;

	//Editor 
	public bool PathPointFoldout = false;
	public bool ComponentsFoldout = false;


	//Subscriptions
	public override void Start()
	{
		base.Start();
		// Event modes leave MoveCoroutine null, so for them Start only rebuilds the segments.
		CreateInstructions();
		//OnEnable already started the movement on first activation
		if (MoveCoroutine != null)
		{
			return;
		}
		//Depending on where we are in the Graph, start the movement
		if (AType == ActivationType.OnStartPingPong)
		{
			MoveCoroutine = StartCoroutine(MovePingPong());
		}
		else if (AType == ActivationType.OnStartNoLoop)
		{
			MoveCoroutine = StartCoroutine(MoveNoLoop());
		}
		else if (AType == ActivationType.OnStartLoop)
		{
			MoveCoroutine = StartCoroutine(MoveLoop());
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();
		if (MoveCoroutine != null)
		{
			// Stops every coroutine on this behaviour, not only MoveCoroutine.
			StopAllCoroutines();
			MoveCoroutine = null;
		}

		// Snaps back to the first point and segment so the next enable starts at the path start.
		transform.position = Points[0].Position;
		CurrentInstruction = 0;
    }

	public override void OnEnable()
	{
		base.OnEnable();
		// Rebuilding here lets changes to Points or AType take effect on the next enable. Event
		// modes start nothing here.
		CreateInstructions();
		//Depending on where we are in the Graph, start the movement
		if (AType == ActivationType.OnStartPingPong)
		{
			MoveCoroutine = StartCoroutine(MovePingPong());
		}
		else if (AType == ActivationType.OnStartNoLoop)
		{
			MoveCoroutine = StartCoroutine(MoveNoLoop());
		}
		else if (AType == ActivationType.OnStartLoop)
		{
			MoveCoroutine = StartCoroutine(MoveLoop());
		}
	}
	
	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();
		Subscribe<StartMoverEvent>(OnMoverStart);
		Subscribe<StopMoverEvent>(OnMoverStop);
	}



	//Subscription functions
	void OnMoverStart(EventContextBase context)
	{
		if (AType == ActivationType.OnEventLoop || AType == ActivationType.OnEventNoLoop || AType == ActivationType.OnEventPingPong)
		{
			// Stopping the running coroutine first keeps two coroutines from moving the object at
			// once.
			if (MoveCoroutine != null)
			{
				StopCoroutine(MoveCoroutine);
			}
			StartMovement();
		}
	}

	void OnMoverStop(EventContextBase context)
	{
		// Leaves position and CurrentInstruction as they are, so the next start continues from
		// here.
		if (MoveCoroutine != null)
		{
			StopCoroutine(MoveCoroutine);
		}
	}


	//Normal functions
	public void CreateInstructions()
	{
		// With fewer than two points there are no segments, and the previous Instructions are
		// kept.
		if (Points.Count < 2)
		{
			return;
		}
		if (Instructions == null)
		{
			Instructions = new List<Instruction>();
		}
		else
		{
			Instructions.Clear();
		}
		PathPoint lastPoint = Points[0];
		for (int i = 1; i < Points.Count; i++)
		{

			Instructions.Add(new Instruction(lastPoint.Position, Points[i].Position, lastPoint.TargetSpeed, Points[i].TargetSpeed));
			lastPoint = Points[i];
		}

		// Loop modes close the path. With points A, B, C this gives A→B, B→C and C→A, so MoveLoop
		// returns to A.
		if (AType == ActivationType.OnEventLoop || AType == ActivationType.OnStartLoop)
		{
			lastPoint = Points[Points.Count - 1];
			Instructions.Add(new Instruction(lastPoint.Position, Points[0].Position, lastPoint.TargetSpeed, Points[0].TargetSpeed));
		}
	}

	/// <summary>
	/// Returns -1 for an empty list or when no point is closer than 1000 units. Because of the
	/// strict comparison, ties go to the lower index.
	/// </summary>
	public int GetClosestPoint()
	{
		float closestDist = 1000;
		int pt = -1;
		for (int i = 0; i < Points.Count; i++)
		{
			Vector2 diff = Points[i].Position - (Vector2)transform.position;
			if (diff.magnitude < closestDist)
			{
				closestDist = diff.magnitude;
				pt = i;
			}
		}
		return pt;
	}

	public void StartMovement()
	{
		// Maps the Start and Event variants of each mode to the same coroutine. It does not stop
		// any coroutine already running.
		if (AType == ActivationType.OnEventPingPong || AType == ActivationType.OnStartPingPong)
		{
			MoveCoroutine = StartCoroutine(MovePingPong());
		}
		else if (AType == ActivationType.OnEventNoLoop || AType == ActivationType.OnStartNoLoop)
		{
			MoveCoroutine = StartCoroutine(MoveNoLoop());
		}
		else if (AType == ActivationType.OnEventLoop || AType == ActivationType.OnStartLoop)
		{
			MoveCoroutine = StartCoroutine(MoveLoop());
		}
	}

	//Coroutines
	public IEnumerator MoveLoop()
	{
		Running = true;

		while (Running)
		{
			float param = Instruct.GetParameter(transform.position);

			//Move onto next point
			if (param > 1)
			{
				// The check runs after the last step, so the object overshoots the point by up to
				// one step before switching segments.
				CurrentInstruction++;
			}

			//Go from the start of the path
			if (CurrentInstruction >= Instructions.Count)
			{
				CurrentInstruction = 0;
				// The continue skips moving and yielding, so segment 0 is checked again in the
				// same frame.
				continue;
			}



			//Update the moving object relatives
            if (StickingScript != null)
            {
				StickingScript.UpdateObjectRelatives();
            }

			transform.position = (Vector2)transform.position + Instruct.Delta(transform.position) * Timeline.fixedDeltaTime;
			
			yield return new WaitForFixedUpdate();
		}
		// Reached only when Running is set false elsewhere.
		MoveCoroutine = null;
	}

	public IEnumerator MovePingPong()
	{
		Running = true;
		// Local to this run, so every restart travels forward first.
		bool ascending = true;
		while (Running)
		{
			float param = Instruct.GetParameter(transform.position);

			//Move onto next point
			if (ascending == true)
			{
				if (param > 1)
				{
					CurrentInstruction++;
				}

				//Invert Motion if we reach the end of the path
				if (CurrentInstruction >= Instructions.Count)
				{
					ascending = false;
					// Turns around on the last segment without moving this iteration. Ping-pong
					// modes add no closing segment.
					CurrentInstruction = Instructions.Count - 1;
					continue;
				}


				//Update the moving object relatives
				if (StickingScript != null)
				{
					StickingScript.UpdateObjectRelatives();
				}

				transform.position = (Vector2)transform.position + Instruct.Delta(transform.position) * Timeline.fixedDeltaTime;
			}
			else
			{
				// Moving backwards, the parameter drops below 0 once the position passes the
				// segment's origin.
				if (param <= 0)
				{
					CurrentInstruction--;
				}

				//Invert Motion if we reach the end of the path
				if (CurrentInstruction < 0)
				{
					ascending = true;
					CurrentInstruction = 0;
					continue;
				}


				//Update the moving object relatives
				if (StickingScript != null)
				{
					StickingScript.UpdateObjectRelatives();
				}

				// The same speed profile is reused, but subtracting the velocity moves the object
				// back toward the segment's origin.
				transform.position = (Vector2)transform.position - Instruct.Delta(transform.position) * Timeline.fixedDeltaTime;
			}



			yield return new WaitForFixedUpdate();
		}

		MoveCoroutine = null;
	}

	public IEnumerator MoveNoLoop()
	{
		// A finished run leaves CurrentInstruction at Instructions.Count, so a restart begins
		// again from the first point.
		if (CurrentInstruction >= Instructions.Count)
		{
			CurrentInstruction = 0;
			transform.position = Points[0].Position;
		}
		Running = true;
		while (Running)
		{
			float param = Instruct.GetParameter(transform.position);

			//Move onto next point
			if (param > 1)
			{
				CurrentInstruction++;
			}


			//Stop when we reach the end of the path
			if (CurrentInstruction >= Instructions.Count)
			{
				// Leaves CurrentInstruction past the end, which the check above relies on.
				Running = false;
				break;
			}


			//Update the moving object relatives
			if (StickingScript != null)
			{
				StickingScript.UpdateObjectRelatives();
			}

			transform.position = (Vector2)transform.position + Instruct.Delta(transform.position) * Timeline.fixedDeltaTime;

			yield return new WaitForFixedUpdate();
		}
		MoveCoroutine = null;
	}
}
