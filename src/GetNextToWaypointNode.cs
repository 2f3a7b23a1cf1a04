/*
 * A behaviour-tree graph node that finds a waypoint next to a target and reports its name. The
 * target can be a waypoint name, a position or a game object. On the editor side, knob clicks
 * record ClickType and ClickIndex. AssignNode and RemoveConnection then keep both ends of each
 * link in step, and serialization stores links by the other node's SerializationIndex. At run
 * time, GetInstructions calls Evaluate, which writes FoundWaypoint. It then pushes that name into
 * linked variable inputs and gathers instructions from either the found branch or the not-found
 * branch.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Has one flow input, two flow outputs (found and not found), one variable input for the target
/// place and one string output for the chosen waypoint name.
/// </summary>
public class GetNextToWaypointNode : NodeBase, IVariableInput, IVariableOutput, IFlowInput, IFlowOutput
{

	#region INPUTS/OUTPUTS
	public InputFlowKnob FlowInput;
	public OutputFlowKnob WaypointFoundFlowOutput;
	public OutputFlowKnob WaypointNotFoundFlowOutput;

	public InputVariableKnob TargetPlaceInput; //Waypoint name/position
	public OutputVariableKnob WaypointNameOutput;


	/// <summary>
	/// Result of the most recent Evaluate, read by GetInstructions. An empty string marks failure.
	/// The CheckIfLinkIsNormal methods also write it.
	/// </summary>
	public string FoundWaypoint;
	#endregion

	/// <summary>
	/// The window is 300 by 120 at pos. Every knob starts unlinked, and ClickIndex -1 with
	/// ClickType None means no knob is selected yet.
	/// </summary>
	public GetNextToWaypointNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
	{
		NodeName = "Get Close Waypoint";
		WindowSize = new Rect(pos, new Vector2(300, 120));
		VarKnobTexture = varTex;
		FlowKnobTexture = flowTex;

		FlowInput = new InputFlowKnob();
		WaypointFoundFlowOutput = new OutputFlowKnob();
		WaypointNotFoundFlowOutput = new OutputFlowKnob();
		TargetPlaceInput = new InputVariableKnob();
		WaypointNameOutput = new OutputVariableKnob();
		ClickIndex = -1;
		// The target input stays Void until AssignNode links it, then takes the source's type;
		// RemoveConnection sets it back to Void.
		TargetPlaceInput.Type = VarTypes.Void;
		WaypointNameOutput.Type = VarTypes.String;
		ClickType = ClickedKnobType.None;
	}

	public Texture2D FlowKnobTexture { get; set; }
	public Texture2D VarKnobTexture { get; set; }

	public InputFlowKnob InputFlow { get { return FlowInput; } }
	/// <summary>
	/// Builds a new array on each call, always in the same order: index 0 is the found branch and
	/// index 1 the not-found branch. ClickIndex, RemoveConnection and serialization all rely on
	/// this order.
	/// </summary>
	public OutputFlowKnob[] OutputFlow
	{
		get
		{
			return new OutputFlowKnob[] { WaypointFoundFlowOutput, WaypointNotFoundFlowOutput };
		}
	}

	public InputVariableKnob[] VariableInputs
	{
		get
		{
			return new InputVariableKnob[] { TargetPlaceInput };
		}
	}

	public OutputVariableKnob[] VariableOutputs
	{
		get
		{
			return new OutputVariableKnob[] { WaypointNameOutput };
		}
	}

	#region INTERACTION OPERATIONS
	/// <summary> Returns false if mouse does not press a knob </summary>
	public override bool CheckInputKnobClick(UnityEngine.Vector2 mousePos)
	{
		// Knob InteractArea rectangles are local to the node window, so the mouse position is
		// shifted by the window origin before hit testing.
		Vector2 pos = mousePos;
		pos.x -= WindowSize.x;
		pos.y -= WindowSize.y;
		// The flow input is tested first, so it wins if the two input areas overlap.
		if (FlowInput.InteractArea.Contains(pos))
		{
			ClickType = ClickedKnobType.InputFlow;
			ClickIndex = 0;
			return true;
		}
		else if (TargetPlaceInput.InteractArea.Contains(pos))
		{
			ClickType = ClickedKnobType.InputVariable;
			ClickIndex = 0;
			return true;
		}
		return false;
	}

	/// <summary> Returns false if mouse does not press a knob </summary>
	public override bool CheckOutputKnobClick(UnityEngine.Vector2 mousePos)
	{
		Vector2 pos = mousePos;
		pos.x -= WindowSize.x;
		pos.y -= WindowSize.y;
		if (WaypointFoundFlowOutput.InteractArea.Contains(pos))
		{
			ClickType = ClickedKnobType.OutputFlow;
			ClickIndex = 0;
			return true;
		}
		else if (WaypointNameOutput.InteractArea.Contains(pos))
		{
			ClickType = ClickedKnobType.OutputVariable;
			ClickIndex = 0;
			return true;
		}
		else if (WaypointNotFoundFlowOutput.InteractArea.Contains(pos))
		{
			ClickType = ClickedKnobType.OutputFlow;
			ClickIndex = 1;
			return true;
		}
		return false;
	}

	/// <summary> Adds node knowledge </summary>
	public override void AssignNode(NodeBase node)
	{
		// Both nodes' ClickType must already be set by the click checks. The input side records
		// the ancestor, then calls node.AssignNode(this) so the output side adds the matching
		// successor. An incompatible pair of knob kinds is ignored.
		switch (ClickType)
		{
			case ClickedKnobType.InputFlow:
				if (node.ClickType != ClickedKnobType.OutputFlow)
					return;
				// An input holds only one ancestor, so any existing link is removed from both ends
				// before the new one replaces it.
				if (FlowInput.Ancestor.Node != null)
					RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
				FlowInput.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
				node.AssignNode(this);
				break;
			case ClickedKnobType.InputVariable:
				if (node.ClickType != ClickedKnobType.OutputVariable)
					return;
				ConnectionInfo info = new ConnectionInfo(ClickedKnobType.OutputVariable, node.ClickIndex, node);
				VarTypes type = node.InputType(info);
				// Only String, Vector and GameObject sources are accepted, the three kinds
				// Evaluate can turn into a waypoint.
				if (type != VarTypes.String && type != VarTypes.Vector && type != VarTypes.GameObject)
					return;
				if (TargetPlaceInput.Ancestor.Node != null)
					RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
				TargetPlaceInput.Ancestor = info;
				TargetPlaceInput.Type = type;
				node.AssignNode(this);
				break;
			case ClickedKnobType.OutputVariable:
				if (node.ClickType != ClickedKnobType.InputVariable)
					return;
				VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));
				break;
			case ClickedKnobType.OutputFlow:
				if (node.ClickType != ClickedKnobType.InputFlow)
					return;
				OutputFlow[ClickIndex].Successors.Add(new ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));
				break;
		}
	}

	/// <summary>
	/// Removes any connection of any kind on this node of the given kind and index.
	/// For inputs, index will just be 0 and there will be only one possible connection rm.
	/// On the other hand, on this node the index of the output doesn't mean wher the connection goes.
	/// Info represents the knob of this node, while auxinfo is the other knob used for identifying only one path from this node's ouput (auxInfo.ConnectionType is irrelevant here)
	/// </summary>
	public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
	{
		// Returns the removed link, or ConnectionInfo.zero when nothing matched.
		ConnectionInfo rem = ConnectionInfo.zero;
		switch (info.ConnectionType)
		{
			case ClickedKnobType.InputFlow:
				if (FlowInput.Ancestor.Node == null)
					return rem;
				// The ancestor is first told to drop its successor entry that points back here.
				// info carries which input knob this is, so the ancestor matches on this node and
				// that index. The local link is cleared afterwards.
				FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
				rem = FlowInput.Ancestor;
				FlowInput.Ancestor.Node = null;
				break;
			case ClickedKnobType.InputVariable:
				if (TargetPlaceInput.Ancestor.Node == null)
					return rem;
				TargetPlaceInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(TargetPlaceInput.Ancestor.ConnectionType, TargetPlaceInput.Ancestor.Index, this), info);
				rem = TargetPlaceInput.Ancestor;
				TargetPlaceInput.Ancestor.Node = null;
				TargetPlaceInput.Type = VarTypes.Void;
				break;
			case ClickedKnobType.OutputFlow:
				// For outputs, info.Index picks the output knob and info.Node the linked node.
				// auxInfo.Index picks which of that node's inputs, so only one path is cut. The
				// i-- keeps the scan from skipping the entry that shifts into slot i after
				// RemoveAt.
				for (int i = 0; i < OutputFlow[info.Index].Successors.Count; i++)
				{
					if (OutputFlow[info.Index].Successors[i].Node == info.Node)
						if (OutputFlow[info.Index].Successors[i].Index == auxInfo.Index)
						{
							rem = OutputFlow[info.Index].Successors[i];
							OutputFlow[info.Index].Successors.RemoveAt(i);
							i--;
						}
				}
				break;
			case ClickedKnobType.OutputVariable:
				for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++)
				{
					if (VariableOutputs[info.Index].Successors[i].Node == info.Node)
						if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index)
						{
							rem = VariableOutputs[info.Index].Successors[i];
							VariableOutputs[info.Index].Successors.RemoveAt(i);
							i--;
						}
				}
				break;
		}
		return rem;
	}

	/// <summary>
	/// Converts the knob's window-local rectangle to global coordinates for drawing connection
	/// handles.
	/// </summary>
	public override Rect GetHandleRect(ClickedKnobType type, int ind)
	{
		if (type == ClickedKnobType.InputFlow)
			return TransformToGlobal(FlowInput.InteractArea);
		if (type == ClickedKnobType.OutputFlow)
			return TransformToGlobal(OutputFlow[ind].InteractArea);
		if (type == ClickedKnobType.InputVariable)
			return TransformToGlobal(TargetPlaceInput.InteractArea);
		if (type == ClickedKnobType.OutputVariable)
			return TransformToGlobal(VariableOutputs[ind].InteractArea);
		return base.GetHandleRect(type, ind);
	}

	/// <summary>
	/// Linked nodes call this to learn the type this node outputs on a given index. Index 0 is the
	/// string waypoint name.
	/// </summary>
	public override VarTypes InputType(ConnectionInfo info) { return VariableOutputs[info.Index].Type; }
	#endregion

	#region SERIALIZATION
	/// <summary>
	/// For the two inputs the node in info is null because input removal only uses the connection
	/// type. Each output link is undone by asking the successor to drop its input link.
	/// </summary>
	public override void DisconnectAll()
	{
		//Disconnect input connections
		if (FlowInput.Ancestor.Node != null)
			RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0,null), ConnectionInfo.zero);
		if (TargetPlaceInput.Ancestor.Node != null)
			RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0,null), ConnectionInfo.zero);

		//Remove output connections
		for (int i = 0; i < OutputFlow.Length; i++)
		{
			if (OutputFlow[i].Successors.Count > 0)
			{
				for (int j = OutputFlow[i].Successors.Count - 1; j >= 0; j--)
				{
					ConnectionInfo other = OutputFlow[i].Successors[j];
					// Each successor is asked to remove its own input link; it calls back and removes
					// its entry from this list, so the list is walked backwards.
					other.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, other.Index, null), ConnectionInfo.zero);
				}
			}
		}
		if (WaypointNameOutput.Successors.Count > 0)
		{
			for (int j = WaypointNameOutput.Successors.Count - 1; j >= 0; j--)
			{
				ConnectionInfo other = WaypointNameOutput.Successors[j];
				other.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, other.Index, null), ConnectionInfo.zero);
			}
		}
	}
	public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
	{
		// Each link is stored as the other node's SerializationIndex, the knob kind and the knob
		// index. An input contributes at most one entry.
		BehaviourTreeScriptableObject.Node_Serialized node = base.SerializeNode();
		node.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
		if (FlowInput.Ancestor.Node != null)
		{
			node.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
		}
		node.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
		node.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(TargetPlaceInput.InteractArea, TargetPlaceInput.Type);
		if (TargetPlaceInput.Ancestor.Node != null)
		{
			node.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(TargetPlaceInput.Ancestor.Node.SerializationIndex, TargetPlaceInput.Ancestor.ConnectionType, TargetPlaceInput.Ancestor.Index));
		}


		// Two slots, one per flow output, in OutputFlow order.
		node.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[2];
		for (int i = 0; i < OutputFlow.Length; i++)
		{
			node.FlowOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(OutputFlow[i].InteractArea, VarTypes.Void);
			for (int j = 0; j < OutputFlow[i].Successors.Count; j++)
			{
				node.FlowOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(OutputFlow[i].Successors[j].Node.SerializationIndex, OutputFlow[i].Successors[j].ConnectionType, OutputFlow[i].Successors[j].Index));
			}
		}
		node.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
		node.VariableOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(WaypointNameOutput.InteractArea, WaypointNameOutput.Type);
		for (int i = 0; i < WaypointNameOutput.Successors.Count; i++)
		{
			node.VariableOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(WaypointNameOutput.Successors[i].Node.SerializationIndex, WaypointNameOutput.Successors[i].ConnectionType, WaypointNameOutput.Successors[i].Index));
		}
		
		node.ClassType = 16;
		return node;
	}
	public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
	{
		// nodes is indexed by the stored NodeId, so every node must already exist in that list
		// before links are restored. Only the first stored entry is read for each input.
		base.DeserializeClass(data, nodes);
		FlowInput.InteractArea = data.FlowInput.InteractArea;
		if (data.FlowInput.NodeIndices.Count > 0)
		{
			FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
			FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
			FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
		}
		// Restored in the same slot order that SerializeNode wrote, so found and not-found
		// branches keep their meaning.
		for (int i = 0; i < data.FlowOutputs.Length; i++)
		{
			OutputFlow[i].InteractArea = data.FlowOutputs[i].InteractArea;
			for (int j = 0; j < data.FlowOutputs[i].NodeIndices.Count; j++)
			{
				OutputFlow[i].Successors.Add(new ConnectionInfo(data.FlowOutputs[i].NodeIndices[j].ConnectionType, data.FlowOutputs[i].NodeIndices[j].Index, nodes[data.FlowOutputs[i].NodeIndices[j].NodeId]));
			}
		}

		TargetPlaceInput.InteractArea = data.VariableInputs[0].InteractArea;
		if (data.VariableInputs[0].NodeIndices.Count > 0)
		{
			TargetPlaceInput.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
			TargetPlaceInput.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
			TargetPlaceInput.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
		}
		WaypointNameOutput.InteractArea = data.VariableOutputs[0].InteractArea;
		for (int i = 0; i < data.VariableOutputs[0].NodeIndices.Count; i++)
		{
			WaypointNameOutput.Successors.Add(new ConnectionInfo(data.VariableOutputs[0].NodeIndices[i].ConnectionType, data.VariableOutputs[0].NodeIndices[i].Index, nodes[data.VariableOutputs[0].NodeIndices[i].NodeId]));
		}
	}
	#endregion

	#region ACTUAL RUN FUNCTIONS
	public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
	{
		// Instructions from the base class come first, and the branch results are appended after
		// them.
		List<EnemyActor.AIInstruction> instructions = base.GetInstructions(actor);

		Evaluate(actor);


		// The name is pushed into linked variable inputs before the found branch runs, so nodes
		// reached through that branch already hold the value when they build their instructions.
		if (FoundWaypoint != string.Empty)
		{
			for (int i = 0; i < WaypointNameOutput.Successors.Count; i++)
				((IVariableInput)(WaypointNameOutput.Successors[i].Node)).SetInput(WaypointNameOutput.Successors[i].Index, FoundWaypoint, actor);
			for (int i = 0; i < WaypointFoundFlowOutput.Successors.Count; i++)
			{
				List<EnemyActor.AIInstruction> instr = WaypointFoundFlowOutput.Successors[i].Node.GetInstructions(actor);
				if (instr != null && instr.Count > 0)
					instructions.AddRange(instr);
			}
		}
		else
		{
			for (int i = 0; i < WaypointNotFoundFlowOutput.Successors.Count; i++)
			{
				List<EnemyActor.AIInstruction> instr = WaypointNotFoundFlowOutput.Successors[i].Node.GetInstructions(actor);
				if (instr != null && instr.Count > 0)
					instructions.AddRange(instr);
			}
		}
		return instructions;
	}

	/// <summary>
	/// Resolves the target input to a waypoint, then picks the neighbour of that waypoint with the
	/// shortest path from the actor. With no target link, an unknown name or a null object, it ends
	/// with FoundWaypoint empty.
	/// </summary>
	public void Evaluate(EnemyActor act)
	{
		if (TargetPlaceInput.Ancestor.Node == null)
		{
			FoundWaypoint = string.Empty;
			return;
		}

		// The input type is asked from the ancestor at run time rather than taken from
		// TargetPlaceInput.Type.
		VarTypes inputType = TargetPlaceInput.Ancestor.Node.InputType(TargetPlaceInput.Ancestor);
		NavigationMesh2D.Waypoint target = null;
		// Name -> Get real position
		if (inputType == VarTypes.String)
		{
			string name = ((IVariableOutput)(TargetPlaceInput.Ancestor.Node)).GetString(TargetPlaceInput.Ancestor.Index, act);
			// A name must match a waypoint exactly through the nav mesh lookup; a missing waypoint
			// fails the node.
			target = act.BattleArena.NavMesh.GetWaypointByName(name);
			if (target == null)
			{
				FoundWaypoint = string.Empty;
				return;
			}
		}
		else if (inputType == VarTypes.Vector || inputType == VarTypes.GameObject)
		{
			Vector2 pos = Vector2.zero;
			if (inputType == VarTypes.Vector)
				pos = ((IVariableOutput)(TargetPlaceInput.Ancestor.Node)).GetVector(TargetPlaceInput.Ancestor.Index, act);
			else
			{
				GameObject go = ((IVariableOutput)(TargetPlaceInput.Ancestor.Node)).GetObject(TargetPlaceInput.Ancestor.Index, act);
				if (go == null)
				{
					FoundWaypoint = string.Empty;
					return;
				}
				pos = go.transform.position;
			}

			// Positions and objects are snapped to the closest Regular waypoint. An object uses
			// its transform position cut down to x and y.
			target = act.BattleArena.NavMesh.GetClosestWaypoint(pos, NavigationMesh2D.WaypointType.Regular);
		}

		//Compute path to all neighbours, the shortest one will be used
		float distance = 1000f;
		int minIndex = -1;
		for (int i = 0; i < target.Links.Count; i++)
		{
			// Aerial links are skipped, so only neighbours reached by other link types are
			// candidates.
			if (target.Links[i].Setting.Type == NavigationMesh2D.LinkType.Aerial)
				continue;

			// Other(target) is the waypoint at the far end of the link from target.
			int pathSize = TestWaypointAvailability(target.Links[i].Other(target),act);

			if (pathSize == 0)
				continue;

			// The comparison is strict, so on equal path lengths the earlier link in target.Links
			// wins.
			if (pathSize < distance)
			{
				distance = pathSize;
				minIndex = i;
			}
		}

		// No path possible or path not found, node fails
		if (minIndex < 0)
		{
			FoundWaypoint = string.Empty;
			return;
		}

		// The result is the chosen neighbour's name, not the target waypoint itself.
		FoundWaypoint = target.Links[minIndex].Other(target).Name;
	}

	public override void FixVariableTypes()
	{
		base.FixVariableTypes();

		// The output is set back to String after the base pass, since this node always outputs a
		// waypoint name.
		WaypointNameOutput.Type = VarTypes.String;
	}

	/// <summary>Returns path distance, or 0 if not available</summary>
	public int TestWaypointAvailability(NavigationMesh2D.Waypoint way, EnemyActor act)
	{
		// Runs A* from the actor's current waypoint to way over Regular waypoints, passing the
		// waypoints other actors have taken and the blocking ones. The returned count of waypoints
		// in the path is the distance measure Evaluate compares.
		var path = act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, way.Position, act.Motion, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act), NavigationMesh2D.WaypointType.Regular);
		if (path == null)
			return 0;
		return path.Count;
	}

	/// <summary>
	/// Sets FoundWaypoint to beforeLast when one of its Normal links ends within 0.5 units of last.
	/// With no such link, FoundWaypoint is left unchanged.
	/// </summary>
	public void CheckIfLinkIsNormal(Vector2 last, NavigationMesh2D.Waypoint beforeLast)
	{
		// Get the one closer
		for (int i = 0; i < beforeLast.Links.Count; i++)
		{
			if ((beforeLast.Links[i].Other(beforeLast).Position - last).magnitude < 0.5f && beforeLast.Links[i].Setting.Type == NavigationMesh2D.LinkType.Normal)
			{
				FoundWaypoint = beforeLast.Name;
				return;
			}
		}
	}

	/// <summary>
	/// Sets FoundWaypoint to beforeLast only when last has a Normal link leading exactly to
	/// beforeLast; otherwise FoundWaypoint is unchanged.
	/// </summary>
	public void CheckIfLinkIsNormal(NavigationMesh2D.Waypoint last, NavigationMesh2D.Waypoint beforeLast)
	{
		// Get the one reachable
		for (int i = 0; i < last.Links.Count; i++)
		{
			if (last.Links[i].Other(last) == beforeLast && last.Links[i].Setting.Type == NavigationMesh2D.LinkType.Normal)
			{
				FoundWaypoint = beforeLast.Name;
				return;
			}
		}
	}
	#endregion

	#region UNUSED FUNCTIONS
	public bool GetBool(int index, EnemyActor actor)
	{
		throw new System.NotImplementedException();
	}

	public float GetFloat(int index, EnemyActor actor)
	{
		throw new System.NotImplementedException();
	}

	public int GetInt(int index, EnemyActor actor)
	{
		throw new System.NotImplementedException();
	}

	public GameObject GetObject(int index, EnemyActor actor)
	{
		throw new System.NotImplementedException();
	}

	public string GetString(int index, EnemyActor actor)
	{
		throw new System.NotImplementedException();
	}

	public Vector2 GetVector(int index, EnemyActor actor)
	{
		throw new System.NotImplementedException();
	}

	public void SetInput(int ind, GameObject inp, EnemyActor act)
	{
		throw new System.NotImplementedException();
	}

	public void SetInput(int ind, float inp, EnemyActor act)
	{
		throw new System.NotImplementedException();
	}

	public void SetInput(int ind, string inp, EnemyActor act)
	{
		throw new System.NotImplementedException();
	}

	public void SetInput(int ind, Vector2 inp, EnemyActor act)
	{
		throw new System.NotImplementedException();
	}

	public void SetInput(int ind, int inp, EnemyActor act)
	{
		throw new System.NotImplementedException();
	}

	public void SetInput(int ind, bool inp, EnemyActor act)
	{
		throw new System.NotImplementedException();
	}
	#endregion

}
