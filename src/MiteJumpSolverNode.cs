/*
 * Editor node for a behaviour tree that, when run for an enemy actor, finds waypoints to leap
 * between and a waypoint to bite from. It checks every actor of another affiliation that is
 * targetable, alive and not a FlyerActor, and walks the chain of waypoints on each side of it over
 * enabled Normal links. Candidates are ranked by the length of an A* path from the evaluating
 * actor. GetInstructions builds one ActorSuroundings per target, then runs FindLeapTarget and
 * FindBiteTarget, which store their results in instance fields. ForceValues then pushes those
 * results to connected inputs before the flow successors are asked for their instructions, and
 * GetString, GetObject and GetInt serve the same fields to readers that pull them. The remaining
 * members are editor wiring (knob hit tests, two-sided connection bookkeeping and serialization),
 * all keyed by the index order of the knob arrays.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Solved values live on the node instance, so between evaluations they describe whichever actor
/// ran the node last.
/// </summary>
public class MiteJumpSolverNode : NodeBase, IVariableOutput, IFlowInput, IFlowOutput, IVariableInput
{
	private NodeBase.OutputFlowKnob[] outputFlow;

	/// <summary>
	/// Built lazily by the VariableOutputs property, whose element order defines the output indices
	/// used throughout the class.
	/// </summary>
	private NodeBase.OutputVariableKnob[] variableOutputs;

	private NodeBase.InputVariableKnob[] variableInputs;

	public NodeBase.InputFlowKnob FlowInput;

	public NodeBase.OutputFlowKnob FlowOutput;

	public NodeBase.InputVariableKnob MaxDistJumpInput;

	public NodeBase.OutputVariableKnob JumpTargetPointOutput;

	public NodeBase.OutputVariableKnob JumpOriginPointOutput;

	public NodeBase.OutputVariableKnob JumpOriginDistanceOutput;

	public NodeBase.OutputVariableKnob BiteTargetOutput;

	public NodeBase.OutputVariableKnob BiteOriginPointOutput;

	public NodeBase.OutputVariableKnob BiteOriginDistanceOutput;

	/// <summary>
	/// Waypoint names chosen by the last solve; string.Empty when no candidate was found.
	/// </summary>
	private string JumpTargetPoint;

	private string JumpOriginPoint;

	private string BiteOriginPoint;

	private GameObject BiteTarget;

	/// <summary>
	/// Path-length costs from the last solve: 1000 when nothing was found, 0 when the actor already
	/// stands on the chosen origin waypoint.
	/// </summary>
	private int JumpOriginDistance;

	private int BiteOriginDistance;

	/// <summary>
	/// One entry per candidate target, rebuilt on every GetInstructions call and read by both
	/// target searches.
	/// </summary>
	private List<MiteJumpSolverNode.ActorSuroundings> ActorData;

	public MiteJumpSolverNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
	{
		base.NodeName = "Mite Jump Solver";
		base.WindowSize = new Rect(pos, new Vector2(230f, 170f));
		this.FlowKnobTexture = flowTex;
		this.VarKnobTexture = varTex;
		this.FlowInput = new NodeBase.InputFlowKnob();
		this.FlowOutput = new NodeBase.OutputFlowKnob();
		this.MaxDistJumpInput = new NodeBase.InputVariableKnob();
		this.JumpTargetPointOutput = new NodeBase.OutputVariableKnob();
		this.JumpOriginPointOutput = new NodeBase.OutputVariableKnob();
		this.JumpOriginDistanceOutput = new NodeBase.OutputVariableKnob();
		this.BiteTargetOutput = new NodeBase.OutputVariableKnob();
		this.BiteOriginPointOutput = new NodeBase.OutputVariableKnob();
		this.BiteOriginDistanceOutput = new NodeBase.OutputVariableKnob();
		// Index -1 with type None means no knob is currently selected.
		this.ClickIndex = -1;
		this.ClickType = NodeBase.ClickedKnobType.None;
		// Knob types are fixed by the node's role; FixVariableTypes re-applies the same values.
		this.MaxDistJumpInput.Type = NodeBase.VarTypes.Int;
		this.JumpTargetPointOutput.Type = NodeBase.VarTypes.String;
		this.JumpOriginPointOutput.Type = NodeBase.VarTypes.String;
		this.JumpOriginDistanceOutput.Type = NodeBase.VarTypes.Int;
		this.BiteTargetOutput.Type = NodeBase.VarTypes.GameObject;
		this.BiteOriginPointOutput.Type = NodeBase.VarTypes.String;
		this.BiteOriginDistanceOutput.Type = NodeBase.VarTypes.Int;
	}

	public Texture2D FlowKnobTexture { get; set; }

	public Texture2D VarKnobTexture { get; set; }

	public NodeBase.InputFlowKnob InputFlow
	{
		get
		{
			return this.FlowInput;
		}
	}

	public NodeBase.OutputFlowKnob[] OutputFlow
	{
		get
		{
			if (this.outputFlow == null)
			{
				this.outputFlow = new NodeBase.OutputFlowKnob[]
				{
					this.FlowOutput
				};
			}
			return this.outputFlow;
		}
	}

	public NodeBase.OutputVariableKnob[] VariableOutputs
	{
		get
		{
			if (this.variableOutputs == null)
			{
				// This order sets output indices 0 to 5 (jump target, jump origin, bite target,
				// bite origin, jump distance, bite distance); CheckOutputKnobClick, the Get
				// methods and serialization all depend on it.
				this.variableOutputs = new NodeBase.OutputVariableKnob[]
				{
					this.JumpTargetPointOutput,
					this.JumpOriginPointOutput,
					this.BiteTargetOutput,
					this.BiteOriginPointOutput,
					this.JumpOriginDistanceOutput,
					this.BiteOriginDistanceOutput
				};
			}
			return this.variableOutputs;
		}
	}

	public NodeBase.InputVariableKnob[] VariableInputs
	{
		get
		{
			if (this.variableInputs == null)
			{
				this.variableInputs = new NodeBase.InputVariableKnob[]
				{
					this.MaxDistJumpInput
				};
			}
			return this.variableInputs;
		}
	}

	public override bool CheckInputKnobClick(Vector2 mousePos)
	{
		// Knob areas are stored relative to the node (GetHandleRect converts them with
		// TransformToGlobal), so the mouse position is shifted by the window origin first.
		Vector2 vector = mousePos;
		vector.x -= base.WindowSize.x;
		vector.y -= base.WindowSize.y;
		// The flow knob is tested first, so it wins if the two areas overlap.
		if (this.FlowInput.InteractArea.Contains(vector))
		{
			this.ClickIndex = 0;
			this.ClickType = NodeBase.ClickedKnobType.InputFlow;
			return true;
		}
		if (this.MaxDistJumpInput.InteractArea.Contains(vector))
		{
			this.ClickIndex = 0;
			this.ClickType = NodeBase.ClickedKnobType.InputVariable;
			return true;
		}
		return false;
	}

	public override bool CheckOutputKnobClick(Vector2 mousePos)
	{
		Vector2 vector = mousePos;
		vector.x -= base.WindowSize.x;
		vector.y -= base.WindowSize.y;
		if (this.FlowOutput.InteractArea.Contains(vector))
		{
			this.ClickIndex = 0;
			this.ClickType = NodeBase.ClickedKnobType.OutputFlow;
			return true;
		}
		// Each ClickIndex here must equal that knob's position in VariableOutputs.
		if (this.JumpTargetPointOutput.InteractArea.Contains(vector))
		{
			this.ClickIndex = 0;
			this.ClickType = NodeBase.ClickedKnobType.OutputVariable;
			return true;
		}
		if (this.JumpOriginPointOutput.InteractArea.Contains(vector))
		{
			this.ClickIndex = 1;
			this.ClickType = NodeBase.ClickedKnobType.OutputVariable;
			return true;
		}
		if (this.BiteTargetOutput.InteractArea.Contains(vector))
		{
			this.ClickIndex = 2;
			this.ClickType = NodeBase.ClickedKnobType.OutputVariable;
			return true;
		}
		if (this.BiteOriginPointOutput.InteractArea.Contains(vector))
		{
			this.ClickIndex = 3;
			this.ClickType = NodeBase.ClickedKnobType.OutputVariable;
			return true;
		}
		if (this.JumpOriginDistanceOutput.InteractArea.Contains(vector))
		{
			this.ClickIndex = 4;
			this.ClickType = NodeBase.ClickedKnobType.OutputVariable;
			return true;
		}
		if (this.BiteOriginDistanceOutput.InteractArea.Contains(vector))
		{
			this.ClickIndex = 5;
			this.ClickType = NodeBase.ClickedKnobType.OutputVariable;
			return true;
		}
		return false;
	}

	public override void AssignNode(NodeBase node)
	{
		// The other node must have clicked the complementary knob kind; any mismatch returns
		// without changing either node.
		switch (this.ClickType)
		{
		case NodeBase.ClickedKnobType.InputFlow:
			if (node.ClickType != NodeBase.ClickedKnobType.OutputFlow)
			{
				return;
			}
			// An input holds a single ancestor, so an existing link is removed first, which also
			// drops this node from the old source's successor list.
			if (this.FlowInput.Ancestor.Node != null)
			{
				this.RemoveConnection(new NodeBase.ConnectionInfo(this.ClickType, this.ClickIndex, null), NodeBase.ConnectionInfo.zero);
			}
			this.FlowInput.Ancestor = new NodeBase.ConnectionInfo(node.ClickType, node.ClickIndex, node);
			// Calls back so the other node, whose ClickType is an output kind, takes its output
			// branch and records this node as a successor, linking both sides.
			node.AssignNode(this);
			break;
		case NodeBase.ClickedKnobType.InputVariable:
		{
			if (node.ClickType != NodeBase.ClickedKnobType.OutputVariable)
			{
				return;
			}
			NodeBase.ConnectionInfo info = new NodeBase.ConnectionInfo(NodeBase.ClickedKnobType.OutputVariable, node.ClickIndex, node);
			// InputType on the source reports the type of its output knob at that index; only Int
			// sources are accepted for the maximum jump distance.
			NodeBase.VarTypes varTypes = node.InputType(info);
			if (varTypes != NodeBase.VarTypes.Int)
			{
				return;
			}
			if (this.MaxDistJumpInput.Ancestor.Node != null)
			{
				this.RemoveConnection(new NodeBase.ConnectionInfo(this.ClickType, this.ClickIndex, null), NodeBase.ConnectionInfo.zero);
			}
			this.MaxDistJumpInput.Ancestor = new NodeBase.ConnectionInfo(node.ClickType, node.ClickIndex, node);
			this.MaxDistJumpInput.Type = NodeBase.VarTypes.Int;
			node.AssignNode(this);
			break;
		}
		case NodeBase.ClickedKnobType.OutputFlow:
			if (node.ClickType != NodeBase.ClickedKnobType.InputFlow)
			{
				return;
			}
			// The output side only appends the successor and makes no callback.
			this.OutputFlow[this.ClickIndex].Successors.Add(new NodeBase.ConnectionInfo(node.ClickType, node.ClickIndex, node));
			break;
		case NodeBase.ClickedKnobType.OutputVariable:
			if (node.ClickType != NodeBase.ClickedKnobType.InputVariable)
			{
				return;
			}
			this.VariableOutputs[this.ClickIndex].Successors.Add(new NodeBase.ConnectionInfo(node.ClickType, node.ClickIndex, node));
			break;
		}
	}

	public override NodeBase.ConnectionInfo RemoveConnection(NodeBase.ConnectionInfo info, NodeBase.ConnectionInfo auxInfo)
	{
		// Stays zero when no matching link exists.
		NodeBase.ConnectionInfo result = NodeBase.ConnectionInfo.zero;
		switch (info.ConnectionType)
		{
		case NodeBase.ClickedKnobType.InputFlow:
			if (this.FlowInput.Ancestor.Node != null)
			{
				// Asks the ancestor to drop its successor entry: info carries the ancestor's own
				// knob type and index plus this node, and auxInfo carries the original info, whose
				// Index tells the ancestor which input of this node was linked.
				this.FlowInput.Ancestor.Node.RemoveConnection(new NodeBase.ConnectionInfo(this.FlowInput.Ancestor.ConnectionType, this.FlowInput.Ancestor.Index, this), info);
				result = this.FlowInput.Ancestor;
				// A null Node marks the input as unconnected; every connection check in the class
				// tests Node != null.
				this.FlowInput.Ancestor.Node = null;
			}
			break;
		case NodeBase.ClickedKnobType.InputVariable:
			if (this.MaxDistJumpInput.Ancestor.Node != null)
			{
				this.MaxDistJumpInput.Ancestor.Node.RemoveConnection(new NodeBase.ConnectionInfo(this.MaxDistJumpInput.Ancestor.ConnectionType, this.MaxDistJumpInput.Ancestor.Index, this), info);
				result = this.MaxDistJumpInput.Ancestor;
				this.MaxDistJumpInput.Ancestor.Node = null;
				// The input reads as Void while unconnected; AssignNode sets it back to Int on the
				// next link.
				this.MaxDistJumpInput.Type = NodeBase.VarTypes.Void;
			}
			break;
		case NodeBase.ClickedKnobType.OutputFlow:
		{
			// Removes every successor that matches both the node and the input index; decrementing
			// i after RemoveAt keeps the shifted next entry from being skipped.
			for (int i = 0; i < this.OutputFlow[info.Index].Successors.Count; i++)
			{
				if (this.OutputFlow[info.Index].Successors[i].Node == info.Node)
				{
					if (this.OutputFlow[info.Index].Successors[i].Index == auxInfo.Index)
					{
						result = this.OutputFlow[info.Index].Successors[i];
						this.OutputFlow[info.Index].Successors.RemoveAt(i);
						i--;
					}
				}
			}
			break;
		}
		case NodeBase.ClickedKnobType.OutputVariable:
		{
			for (int j = 0; j < this.VariableOutputs[info.Index].Successors.Count; j++)
			{
				if (this.VariableOutputs[info.Index].Successors[j].Node == info.Node)
				{
					if (this.VariableOutputs[info.Index].Successors[j].Index == auxInfo.Index)
					{
						result = this.VariableOutputs[info.Index].Successors[j];
						this.VariableOutputs[info.Index].Successors.RemoveAt(j);
						j--;
					}
				}
			}
			break;
		}
		}
		return result;
	}

	public override Rect GetHandleRect(NodeBase.ClickedKnobType type, int ind)
	{
		if (type == NodeBase.ClickedKnobType.InputFlow)
		{
			// Turns a knob's node-local area into global coordinates; unknown knob types fall back
			// to the base implementation.
			return base.TransformToGlobal(this.FlowInput.InteractArea);
		}
		if (type == NodeBase.ClickedKnobType.InputVariable)
		{
			return base.TransformToGlobal(this.VariableInputs[ind].InteractArea);
		}
		if (type == NodeBase.ClickedKnobType.OutputFlow)
		{
			return base.TransformToGlobal(this.OutputFlow[ind].InteractArea);
		}
		if (type == NodeBase.ClickedKnobType.OutputVariable)
		{
			return base.TransformToGlobal(this.VariableOutputs[ind].InteractArea);
		}
		return base.GetHandleRect(type, ind);
	}

	public override NodeBase.VarTypes InputType(NodeBase.ConnectionInfo info)
	{
		// Returns the type of this node's output knob at info.Index; other nodes query it before
		// linking one of their inputs here.
		return this.VariableOutputs[info.Index].Type;
	}

	public override void DisconnectAll()
	{
		// Inputs are cut first, each through RemoveConnection so the ancestor side is also
		// updated.
		if (this.FlowInput.Ancestor.Node != null)
		{
			this.RemoveConnection(new NodeBase.ConnectionInfo(NodeBase.ClickedKnobType.InputFlow, 0, null), NodeBase.ConnectionInfo.zero);
		}
		if (this.MaxDistJumpInput.Ancestor.Node != null)
		{
			this.RemoveConnection(new NodeBase.ConnectionInfo(NodeBase.ClickedKnobType.InputVariable, 0, null), NodeBase.ConnectionInfo.zero);
		}
		for (int i = 0; i < this.OutputFlow.Length; i++)
		{
			if (this.OutputFlow[i].Successors.Count > 0)
			{
				// Walks backwards because a successor's input branch, as in this class, calls back
				// into this node and removes that very entry; going from the end keeps the
				// remaining indices valid.
				for (int j = this.OutputFlow[i].Successors.Count - 1; j >= 0; j--)
				{
					NodeBase.ConnectionInfo info = this.OutputFlow[i].Successors[j];
					info.Node.RemoveConnection(new NodeBase.ConnectionInfo(NodeBase.ClickedKnobType.InputFlow, info.Index, null), NodeBase.ConnectionInfo.zero);
				}
			}
		}
		for (int k = 0; k < this.VariableOutputs.Length; k++)
		{
			if (this.VariableOutputs[k].Successors.Count > 0)
			{
				for (int l = this.VariableOutputs[k].Successors.Count - 1; l >= 0; l--)
				{
					NodeBase.ConnectionInfo info2 = this.VariableOutputs[k].Successors[l];
					info2.Node.RemoveConnection(new NodeBase.ConnectionInfo(NodeBase.ClickedKnobType.InputVariable, info2.Index, null), NodeBase.ConnectionInfo.zero);
				}
			}
		}
	}

	public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
	{
		// The base class fills the shared fields; this override adds knobs and connections.
		BehaviourTreeScriptableObject.Node_Serialized node_Serialized = base.SerializeNode();
		node_Serialized.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(this.FlowInput.InteractArea, NodeBase.VarTypes.Void);
		if (this.FlowInput.Ancestor.Node != null)
		{
			// A connection is stored as the other node's SerializationIndex plus its knob type and
			// index, so links can be rebuilt from a node list.
			node_Serialized.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(this.FlowInput.Ancestor.Node.SerializationIndex, this.FlowInput.Ancestor.ConnectionType, this.FlowInput.Ancestor.Index));
		}
		// Exactly one variable input slot, matching MaxDistJumpInput.
		node_Serialized.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
		node_Serialized.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(this.MaxDistJumpInput.InteractArea, this.MaxDistJumpInput.Type);
		if (this.MaxDistJumpInput.Ancestor.Node != null)
		{
			node_Serialized.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(this.MaxDistJumpInput.Ancestor.Node.SerializationIndex, this.MaxDistJumpInput.Ancestor.ConnectionType, this.MaxDistJumpInput.Ancestor.Index));
		}
		node_Serialized.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[this.OutputFlow.Length];
		for (int i = 0; i < this.OutputFlow.Length; i++)
		{
			node_Serialized.FlowOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(this.OutputFlow[i].InteractArea, NodeBase.VarTypes.Void);
			for (int j = 0; j < this.OutputFlow[i].Successors.Count; j++)
			{
				node_Serialized.FlowOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(this.OutputFlow[i].Successors[j].Node.SerializationIndex, this.OutputFlow[i].Successors[j].ConnectionType, this.OutputFlow[i].Successors[j].Index));
			}
		}
		node_Serialized.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[this.VariableOutputs.Length];
		for (int k = 0; k < this.VariableOutputs.Length; k++)
		{
			NodeBase.OutputVariableKnob outputVariableKnob = this.VariableOutputs[k];
			node_Serialized.VariableOutputs[k] = new BehaviourTreeScriptableObject.IO_Serialized(outputVariableKnob.InteractArea, outputVariableKnob.Type);
			for (int l = 0; l < outputVariableKnob.Successors.Count; l++)
			{
				node_Serialized.VariableOutputs[k].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(outputVariableKnob.Successors[l].Node.SerializationIndex, outputVariableKnob.Successors[l].ConnectionType, outputVariableKnob.Successors[l].Index));
			}
		}
		// Class type tag stored with the serialized data.
		node_Serialized.ClassType = 20;
		return node_Serialized;
	}

	public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
	{
		// The nodes list must be ordered so that a position equals the SerializationIndex written
		// by SerializeNode, because NodeId is used directly as an index.
		base.DeserializeClass(data, nodes);
		this.FlowInput.InteractArea = data.FlowInput.InteractArea;
		if (data.FlowInput.NodeIndices.Count > 0)
		{
			// Only the first recorded ancestor is restored, since an input holds one link.
			this.FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
			this.FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
			this.FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
		}
		this.MaxDistJumpInput.InteractArea = data.VariableInputs[0].InteractArea;
		// The stored type is restored here, but FixVariableTypes forces the fixed types again.
		this.MaxDistJumpInput.Type = data.VariableInputs[0].VarType;
		if (data.VariableInputs[0].NodeIndices.Count > 0)
		{
			this.MaxDistJumpInput.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
			this.MaxDistJumpInput.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
			this.MaxDistJumpInput.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
		}
		for (int i = 0; i < data.FlowOutputs.Length; i++)
		{
			this.OutputFlow[i].InteractArea = data.FlowOutputs[0].InteractArea;
			for (int j = 0; j < data.FlowOutputs[0].NodeIndices.Count; j++)
			{
				this.OutputFlow[i].Successors.Add(new NodeBase.ConnectionInfo(data.FlowOutputs[0].NodeIndices[j].ConnectionType, data.FlowOutputs[0].NodeIndices[j].Index, nodes[data.FlowOutputs[0].NodeIndices[j].NodeId]));
			}
		}
		for (int k = 0; k < data.VariableOutputs.Length; k++)
		{
			NodeBase.OutputVariableKnob outputVariableKnob = this.VariableOutputs[k];
			outputVariableKnob.InteractArea = data.VariableOutputs[k].InteractArea;
			// Successors are appended, so this expects a freshly constructed node with empty
			// successor lists.
			for (int l = 0; l < data.VariableOutputs[k].NodeIndices.Count; l++)
			{
				outputVariableKnob.Successors.Add(new NodeBase.ConnectionInfo(data.VariableOutputs[k].NodeIndices[l].ConnectionType, data.VariableOutputs[k].NodeIndices[l].Index, nodes[data.VariableOutputs[k].NodeIndices[l].NodeId]));
			}
		}
	}

	public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
	{
		// Base instructions come first; each successor's instructions are appended after them.
		List<EnemyActor.AIInstruction> instructions = base.GetInstructions(actor);
		// The list is reused and cleared so targets from the previous evaluation do not carry
		// over.
		if (this.ActorData == null)
		{
			this.ActorData = new List<MiteJumpSolverNode.ActorSuroundings>();
		}
		else
		{
			this.ActorData.Clear();
		}
		// The maximum jump distance is pulled from the connected Int source at its output index,
		// or is 3 when nothing is connected.
		int num = (this.MaxDistJumpInput.Ancestor.Node == null) ? 3 : ((IVariableOutput)this.MaxDistJumpInput.Ancestor.Node).GetInt(this.MaxDistJumpInput.Ancestor.Index, actor);
		for (int i = 0; i < actor.BattleArena.ActorManager.Actors.Count; i++)
		{
			Actor actor2 = actor.BattleArena.ActorManager[i];
			// A target must have a different affiliation, be targetable and alive, and not be a
			// FlyerActor.
			if (actor2.Affiliation != actor.Affiliation && !actor2.NotTargetable && actor2.Alive && !(actor2 is FlyerActor))
			{
				// The chain depth passed is num - 1: with num 3, chain entries get DistFromTarget
				// 0, 1 and 2, so each side holds up to 3 entries and a list index equals its
				// distance.
				MiteJumpSolverNode.ActorSuroundings item = new MiteJumpSolverNode.ActorSuroundings(actor2, num - 1, actor);
				this.ActorData.Add(item);
			}
		}
		// The leap search gets the full num, not num - 1. Both searches run before ForceValues so
		// successors receive fresh inputs.
		this.FindLeapTarget(actor, num);
		this.FindBiteTarget(actor);
		this.ForceValues(actor);
		// Flow successors are evaluated in the order they were connected.
		for (int j = 0; j < this.FlowOutput.Successors.Count; j++)
		{
			instructions.AddRange(this.FlowOutput.Successors[j].Node.GetInstructions(actor));
		}
		return instructions;
	}

	/// <summary>
	/// Searches every target for a free origin on one side and a free landing spot on the other
	/// side, using the origin with the shortest path. Example with maxDist 3 and three free entries
	/// per side: left j 2 gives min(3 - 2, 3) - 1 = 0, so only right slot 0 is tried; j 1 gives
	/// min(2, 3) - 1 = 1, so right slots 1 and 0 are tried. In every pair, j + k stays at most
	/// maxDist - 1.
	/// </summary>
	public void FindLeapTarget(EnemyActor act, int maxDist)
	{
		// 1000 acts as an unreached cost, so any real path replaces it.
		int num = 1000;
		NavigationMesh2D.Waypoint waypoint = null;
		NavigationMesh2D.Waypoint waypoint2 = null;
		// Occupied and blocking waypoints are handed to every A* query below.
		List<NavigationMesh2D.Waypoint> blockingWaypoints = act.BattleArena.GetBlockingWaypoints(act);
		List<NavigationMesh2D.Waypoint> takenWaypoints = act.BattleArena.GetTakenWaypoints(act);
		for (int i = 0; i < this.ActorData.Count; i++)
		{
			MiteJumpSolverNode.ActorSuroundings actorSuroundings = this.ActorData[i];
			// At least two left entries are needed because j stops above 0; the slot next to the
			// target is never a leap origin.
			if (actorSuroundings.Lefts.Count > 1)
			{
				for (int j = actorSuroundings.Lefts.Count - 1; j > 0; j--)
				{
					if (!actorSuroundings.Lefts[j].Taken)
					{
						int num2 = maxDist - j;
						num2 = Mathf.Min(num2, actorSuroundings.Rights.Count) - 1;
						for (int k = num2; k >= 0; k--)
						{
							if (!actorSuroundings.Rights[k].Taken)
							{
								// The owner is skipped in the Taken check, so the actor's own
								// waypoint counts as free and can match here; cost 0 then
								// overwrites unconditionally, so a later zero-cost match replaces
								// an earlier one.
								if (act.CurrentWaypoint == actorSuroundings.Lefts[j].Way)
								{
									num = 0;
									waypoint = act.CurrentWaypoint;
									waypoint2 = actorSuroundings.Rights[k].Way;
								}
								else
								{
									// Cost is the number of waypoints in the path from the actor's
									// position to the origin; a null path is treated as
									// unreachable, and the strict < keeps the first candidate
									// found at any given length.
									List<NavigationMesh2D.Waypoint> list = act.BattleArena.NavMesh.AStar(act.transform.position, actorSuroundings.Lefts[j].Way.Position, act.Motion, takenWaypoints, blockingWaypoints, NavigationMesh2D.WaypointType.Regular);
									if (list != null && list.Count < num)
									{
										num = list.Count;
										waypoint = actorSuroundings.Lefts[j].Way;
										waypoint2 = actorSuroundings.Rights[k].Way;
									}
								}
							}
						}
					}
				}
			}
			// Mirror of the left pass: origin on the right chain, landing spot on the left chain.
			if (actorSuroundings.Rights.Count > 1)
			{
				for (int l = actorSuroundings.Rights.Count - 1; l > 0; l--)
				{
					if (!actorSuroundings.Rights[l].Taken)
					{
						int num3 = maxDist - l;
						num3 = Mathf.Min(num3, actorSuroundings.Lefts.Count) - 1;
						for (int m = num3; m >= 0; m--)
						{
							if (!actorSuroundings.Lefts[m].Taken)
							{
								if (act.CurrentWaypoint == actorSuroundings.Rights[l].Way)
								{
									num = 0;
									waypoint = act.CurrentWaypoint;
									waypoint2 = actorSuroundings.Lefts[m].Way;
								}
								else
								{
									List<NavigationMesh2D.Waypoint> list2 = act.BattleArena.NavMesh.AStar(act.transform.position, actorSuroundings.Rights[l].Way.Position, act.Motion, takenWaypoints, blockingWaypoints, NavigationMesh2D.WaypointType.Regular);
									if (list2 != null && list2.Count < num)
									{
										num = list2.Count;
										waypoint = actorSuroundings.Rights[l].Way;
										waypoint2 = actorSuroundings.Lefts[m].Way;
									}
								}
							}
						}
					}
				}
			}
		}
		// With no candidate, the distance stays 1000 and both names become empty strings.
		this.JumpOriginDistance = num;
		this.JumpOriginPoint = ((waypoint == null) ? string.Empty : waypoint.Name);
		this.JumpTargetPoint = ((waypoint2 == null) ? string.Empty : waypoint2.Name);
	}

	/// <summary>
	/// Looks only at slot 0 on each side, the waypoint directly next to each target, and keeps the
	/// one the actor reaches by the shortest path.
	/// </summary>
	public void FindBiteTarget(EnemyActor act)
	{
		int num = 1000;
		NavigationMesh2D.Waypoint waypoint = null;
		Actor actor = null;
		List<NavigationMesh2D.Waypoint> blockingWaypoints = act.BattleArena.GetBlockingWaypoints(act);
		List<NavigationMesh2D.Waypoint> takenWaypoints = act.BattleArena.GetTakenWaypoints(act);
		for (int i = 0; i < this.ActorData.Count; i++)
		{
			MiteJumpSolverNode.ActorSuroundings actorSuroundings = this.ActorData[i];
			// The right slot is checked before the left, so on equal path lengths the right one
			// found earlier is kept.
			if (actorSuroundings.Rights.Count > 0 && !actorSuroundings.Rights[0].Taken)
			{
				if (act.CurrentWaypoint == actorSuroundings.Rights[0].Way)
				{
					num = 0;
					waypoint = act.CurrentWaypoint;
					actor = actorSuroundings.Act;
				}
				else
				{
					List<NavigationMesh2D.Waypoint> list = act.BattleArena.NavMesh.AStar(act.transform.position, actorSuroundings.Rights[0].Way.Position, act.Motion, takenWaypoints, blockingWaypoints, NavigationMesh2D.WaypointType.Regular);
					if (list != null && list.Count < num)
					{
						num = list.Count;
						waypoint = actorSuroundings.Rights[0].Way;
						actor = actorSuroundings.Act;
					}
				}
			}
			if (actorSuroundings.Lefts.Count > 0 && !actorSuroundings.Lefts[0].Taken)
			{
				// As in the leap search, standing on the slot already gives cost 0 and overwrites
				// any earlier choice.
				if (act.CurrentWaypoint == actorSuroundings.Lefts[0].Way)
				{
					num = 0;
					waypoint = act.CurrentWaypoint;
					actor = actorSuroundings.Act;
				}
				else
				{
					List<NavigationMesh2D.Waypoint> list2 = act.BattleArena.NavMesh.AStar(act.transform.position, actorSuroundings.Lefts[0].Way.Position, act.Motion, takenWaypoints, blockingWaypoints, NavigationMesh2D.WaypointType.Regular);
					if (list2 != null && list2.Count < num)
					{
						num = list2.Count;
						waypoint = actorSuroundings.Lefts[0].Way;
						actor = actorSuroundings.Act;
					}
				}
			}
		}
		this.BiteOriginDistance = num;
		this.BiteOriginPoint = ((waypoint == null) ? string.Empty : waypoint.Name);
		// BiteTarget is null when no free adjacent slot was reachable.
		this.BiteTarget = ((!(actor == null)) ? actor.gameObject : null);
	}

	/// <summary>
	/// Sends each stored value to every input linked to the matching output, addressed by the
	/// successor's own input index.
	/// </summary>
	public void ForceValues(EnemyActor act)
	{
		for (int i = 0; i < this.JumpOriginPointOutput.Successors.Count; i++)
		{
			((IVariableInput)this.JumpOriginPointOutput.Successors[i].Node).SetInput(this.JumpOriginPointOutput.Successors[i].Index, this.JumpOriginPoint, act);
		}
		for (int j = 0; j < this.JumpTargetPointOutput.Successors.Count; j++)
		{
			((IVariableInput)this.JumpTargetPointOutput.Successors[j].Node).SetInput(this.JumpTargetPointOutput.Successors[j].Index, this.JumpTargetPoint, act);
		}
		for (int k = 0; k < this.BiteOriginPointOutput.Successors.Count; k++)
		{
			((IVariableInput)this.BiteOriginPointOutput.Successors[k].Node).SetInput(this.BiteOriginPointOutput.Successors[k].Index, this.BiteOriginPoint, act);
		}
		for (int l = 0; l < this.BiteTargetOutput.Successors.Count; l++)
		{
			((IVariableInput)this.BiteTargetOutput.Successors[l].Node).SetInput(this.BiteTargetOutput.Successors[l].Index, this.BiteTarget, act);
		}
		for (int m = 0; m < this.JumpOriginDistanceOutput.Successors.Count; m++)
		{
			((IVariableInput)this.JumpOriginDistanceOutput.Successors[m].Node).SetInput(this.JumpOriginDistanceOutput.Successors[m].Index, this.JumpOriginDistance, act);
		}
		for (int n = 0; n < this.BiteOriginDistanceOutput.Successors.Count; n++)
		{
			((IVariableInput)this.BiteOriginDistanceOutput.Successors[n].Node).SetInput(this.BiteOriginDistanceOutput.Successors[n].Index, this.BiteOriginDistance, act);
		}
	}

	/// <summary>
	/// Runs after the base fix and overrides any type restored from serialized data with the node's
	/// fixed types.
	/// </summary>
	public override void FixVariableTypes()
	{
		base.FixVariableTypes();
		this.MaxDistJumpInput.Type = NodeBase.VarTypes.Int;
		this.JumpTargetPointOutput.Type = NodeBase.VarTypes.String;
		this.JumpOriginPointOutput.Type = NodeBase.VarTypes.String;
		this.JumpOriginDistanceOutput.Type = NodeBase.VarTypes.Int;
		this.BiteTargetOutput.Type = NodeBase.VarTypes.GameObject;
		this.BiteOriginPointOutput.Type = NodeBase.VarTypes.String;
		this.BiteOriginDistanceOutput.Type = NodeBase.VarTypes.Int;
	}

	/// <summary>
	/// MaxDistJumpInput is read from its ancestor in GetInstructions, so pushed values are not needed.
	/// </summary>
	public void SetInput(int ind, bool inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, int inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, float inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, Vector2 inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, string inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, GameObject inp, EnemyActor act)
	{
	}

	/// <summary>
	/// Pulled outputs give the last solved values, by the VariableOutputs order.
	/// </summary>
	public string GetString(int index, EnemyActor actor)
	{
		// Indices follow the VariableOutputs order; an index of the wrong kind returns null.
		return index == 0 ? this.JumpTargetPoint : index == 1 ? this.JumpOriginPoint : index == 3 ? this.BiteOriginPoint : null;
	}

	public GameObject GetObject(int index, EnemyActor actor)
	{
		return index == 2 ? this.BiteTarget : null;
	}

	public int GetInt(int index, EnemyActor actor)
	{
		// Indices 4 and 5 are the distance outputs; any other index returns 0.
		return index == 4 ? this.JumpOriginDistance : index == 5 ? this.BiteOriginDistance : 0;
	}

	public bool GetBool(int index, EnemyActor actor)
	{
		// The node has no bool, float or vector outputs, so these always return defaults.
		return false;
	}

	public float GetFloat(int index, EnemyActor actor)
	{
		return 0f;
	}

	public Vector2 GetVector(int index, EnemyActor actor)
	{
		return Vector2.zero;
	}

	/// <summary>
	/// One waypoint in a target's left or right chain. Only enabled Normal links are
	/// followed, so a chain stops at any other link type.
	/// </summary>
	public class WaypointInfo
	{
		public NavigationMesh2D.Waypoint Way;

		/// <summary>
		/// True when an actor other than the owner that is alive and targetable stands on this
		/// waypoint.
		/// </summary>
		public bool Taken;

		/// <summary>
		/// Neighbours in the chain; the link back toward the target is kept as well.
		/// </summary>
		public MiteJumpSolverNode.WaypointInfo Left;

		public MiteJumpSolverNode.WaypointInfo Right;

		/// <summary>
		/// -1 at the target's own waypoint, increasing by 1 per step outward.
		/// </summary>
		public int DistFromTarget;

		/// <summary>
		/// Root constructor for the target's waypoint: it always expands one step to each side,
		/// whatever maxDist is.
		/// </summary>
		public WaypointInfo(NavigationMesh2D.Waypoint way, Actor act, int maxDist, EnemyActor owner)
		{
			this.Way = way;
			this.DistFromTarget = -1;
			this.Taken = false;
			// The scan stops at the first occupant found.
			for (int i = 0; i < act.BattleArena.ActorManager.Actors.Count; i++)
			{
				Actor actor = act.BattleArena.ActorManager[i];
				if (!(owner == actor) && !actor.NotTargetable)
				{
					if (actor.Alive && actor.CurrentWaypoint == way)
					{
						this.Taken = true;
						break;
					}
				}
			}
			// A negative key is treated as no link on that side; disabled links and other link
			// types also end the chain.
			if (way.LeftKey >= 0 && way.Links[way.LeftKey].Setting.Type == NavigationMesh2D.LinkType.Normal && way.Links[way.LeftKey].Setting.Enabled)
			{
				// Other gives the waypoint at the far end of the link.
				NavigationMesh2D.Waypoint way2 = way.Links[way.LeftKey].Other(way);
				this.Left = new MiteJumpSolverNode.WaypointInfo(way2, act, this, false, maxDist, owner);
			}
			else
			{
				this.Left = null;
			}
			if (way.RightKey >= 0 && way.Links[way.RightKey].Setting.Type == NavigationMesh2D.LinkType.Normal && way.Links[way.RightKey].Setting.Enabled)
			{
				NavigationMesh2D.Waypoint way3 = way.Links[way.RightKey].Other(way);
				this.Right = new MiteJumpSolverNode.WaypointInfo(way3, act, this, true, maxDist, owner);
			}
			else
			{
				this.Right = null;
			}
		}

		/// <summary>
		/// Chain constructor: builds one further entry outward from info, in the direction given by
		/// isRight.
		/// </summary>
		public WaypointInfo(NavigationMesh2D.Waypoint way, Actor act, MiteJumpSolverNode.WaypointInfo info, bool isRight, int maxDist, EnemyActor owner)
		{
			this.Way = way;
			// Example: the root has -1, so its neighbour gets 0 and the next one out gets 1.
			this.DistFromTarget = info.DistFromTarget + 1;
			this.Taken = false;
			for (int i = 0; i < act.BattleArena.ActorManager.Actors.Count; i++)
			{
				Actor actor = act.BattleArena.ActorManager[i];
				if (!(owner == actor) && !actor.NotTargetable)
				{
					if (actor.Alive && actor.CurrentWaypoint == way)
					{
						this.Taken = true;
						break;
					}
				}
			}
			if (isRight)
			{
				// The back-link points toward the target, and only the same direction is extended,
				// so each chain runs straight outward.
				this.Left = info;
				// Growth stops once DistFromTarget reaches maxDist; with maxDist 0 (a jump
				// distance of 1), each side keeps only its direct neighbour.
				if (this.DistFromTarget < maxDist && way.RightKey >= 0 && way.Links[way.RightKey].Setting.Type == NavigationMesh2D.LinkType.Normal && way.Links[way.RightKey].Setting.Enabled)
				{
					NavigationMesh2D.Waypoint way2 = way.Links[way.RightKey].Other(way);
					this.Right = new MiteJumpSolverNode.WaypointInfo(way2, act, this, true, maxDist, owner);
				}
				else
				{
					this.Right = null;
				}
			}
			else
			{
				this.Right = info;
				if (this.DistFromTarget < maxDist && way.LeftKey >= 0 && way.Links[way.LeftKey].Setting.Type == NavigationMesh2D.LinkType.Normal && way.Links[way.LeftKey].Setting.Enabled)
				{
					NavigationMesh2D.Waypoint way3 = way.Links[way.LeftKey].Other(way);
					this.Left = new MiteJumpSolverNode.WaypointInfo(way3, act, this, false, maxDist, owner);
				}
				else
				{
					this.Left = null;
				}
			}
		}
	}

	public class ActorSuroundings
	{
		public Actor Act;

		public List<MiteJumpSolverNode.WaypointInfo> Lefts;

		public List<MiteJumpSolverNode.WaypointInfo> Rights;

		/// <summary>
		/// Lists start at the target's neighbours and run outward, excluding the target's own
		/// waypoint, so Lefts[i] and Rights[i] have DistFromTarget i.
		/// </summary>
		public ActorSuroundings(Actor act, int maxDist, EnemyActor owner)
		{
			this.Act = act;
			this.Lefts = new List<MiteJumpSolverNode.WaypointInfo>();
			this.Rights = new List<MiteJumpSolverNode.WaypointInfo>();
			MiteJumpSolverNode.WaypointInfo waypointInfo = new MiteJumpSolverNode.WaypointInfo(act.CurrentWaypoint, act, maxDist, owner);
			// Left-chain entries point outward through Left and back through Right, so following
			// Left from the root's neighbour walks away from the target; the right chain is walked
			// the same way through Right.
			for (MiteJumpSolverNode.WaypointInfo waypointInfo2 = waypointInfo.Left; waypointInfo2 != null; waypointInfo2 = waypointInfo2.Left)
			{
				this.Lefts.Add(waypointInfo2);
			}
			for (MiteJumpSolverNode.WaypointInfo waypointInfo3 = waypointInfo.Right; waypointInfo3 != null; waypointInfo3 = waypointInfo3.Right)
			{
				this.Rights.Add(waypointInfo3);
			}
		}
	}
}
