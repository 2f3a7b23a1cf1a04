using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Editor node with one input flow, one output flow and one variable input. When run, it emits a
/// Melee instruction whose target comes from a connected Vector, GameObject or String variable.
/// </summary>
public class MeleeAttackNode : NodeBase, IVariableInput, IFlowInput, IFlowOutput
{
	public NodeBase.InputFlowKnob FlowInput;
	public NodeBase.OutputFlowKnob FlowOutput;

	public NodeBase.InputVariableKnob TargetSpotNode;

	public MeleeAttackNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id)
		: base(tree, id)
	{
		this.NodeName = "Melee Attack Node";
		this.WindowSize = new Rect(pos, new Vector2(230.0f, 60.0f));

		this.VarKnobTexture = varTex;
		this.FlowKnobTexture = flowTex;

		this.FlowInput = new InputFlowKnob();
		this.FlowOutput = new OutputFlowKnob();

		this.TargetSpotNode = new InputVariableKnob();

		this.ClickIndex = -1;

		// Void marks the knob as having no typed connection yet. AssignNode and DeserializeClass
		// replace it with the connected variable's type.
		this.TargetSpotNode.Type = VarTypes.Void;
		this.ClickType = ClickedKnobType.None;
	}

	/// <summary>
	/// Gets or sets the output and input variable knob textures
	/// </summary>
	public Texture2D VarKnobTexture { get; set; }
	/// <summary>
	/// Gets or sets the input and output flow knob textures
	/// </summary>
	public Texture2D FlowKnobTexture { get; set; }

	/// <summary>
	/// Returns all of the input variable knobs of this node
	/// </summary>
	public NodeBase.InputVariableKnob[] VariableInputs
	{
		get
		{
			return new InputVariableKnob[] { this.TargetSpotNode };
		}
	}

	/// <summary>
	/// Returns this node's input flow knob
	/// </summary>
	public NodeBase.InputFlowKnob InputFlow
	{
		get
		{
			return this.FlowInput;
		}
	}

	/// <summary>
	/// Returns all of this node's output flow knobs
	/// </summary>
	public NodeBase.OutputFlowKnob[] OutputFlow
	{
		get
		{
			return new OutputFlowKnob[] { this.FlowOutput };
		}
	}

	/// <summary>
	/// Gets the node's normal color
	/// </summary>
	public override Color NormalColor
	{
		get
		{
			return MoveNode.ActNormalColor;
		}
	}

	/// <summary>
	/// Gets the node's active color
	/// </summary>
	public override Color ActiveColor
	{
		get
		{
			return MoveNode.ActActiveColor;
		}
	}

	/// <summary>
	/// Checks if the mouse has clicked an input knob and sets the click details
	/// </summary>
	/// <param name="mousePos">Position of the mouse of the current event after it has been shifted to be window relative</param>
	/// <returns>Whether an input knob was clicked</returns>
	public override bool CheckInputKnobClick(Vector2 mousePos)
	{
		// Knob interact areas are stored relative to the node window, so the window origin is
		// subtracted. For example, a mouse at (300,150) over a window at (250,100) tests (50,50).
		Vector2 relPos = mousePos;
		relPos.x -= this.WindowSize.x;
		relPos.y -= this.WindowSize.y;

		// The flow knob is tested before the variable knob, so a click where both overlap selects
		// the flow knob.
		if (this.FlowInput.InteractArea.Contains(relPos))
		{
			this.ClickType = ClickedKnobType.InputFlow;
			this.ClickIndex = 0;
			return true;
		}

		if (this.TargetSpotNode.InteractArea.Contains(relPos))
		{
			this.ClickType = ClickedKnobType.InputVariable;
			this.ClickIndex = 0;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checks if the mouse has clicked an output knob and sets the click details
	/// </summary>
	/// <param name="mousePos">Position of the mouse of the current event</param>
	/// <returns>Whether an output flow knob was clicked</returns>
	public override bool CheckOutputKnobClick(Vector2 mousePos)
	{
		Vector2 relPos = mousePos;
		relPos.x -= this.WindowSize.x;
		relPos.y -= this.WindowSize.y;

		//If the mouse click was within an output flow knob
		if (this.FlowOutput.InteractArea.Contains(relPos))
		{
			this.ClickType = ClickedKnobType.OutputFlow;
			this.ClickIndex = 0;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Assigns a node to a knob
	/// </summary>
	/// <param name="node">Node to connect to</param>
	public override void AssignNode(NodeBase node)
	{
		//If it was an input flow knob, set as the ancestor
		if (this.ClickType == ClickedKnobType.InputFlow)
		{
			//If the selected node was not an output flow, do nothing
			if (node.ClickType != ClickedKnobType.OutputFlow)
				return;

			//If the input knob was already connected, remove connection
			if (this.FlowInput.Ancestor.Node != null)
			{
				ConnectionInfo removeInfo = new ConnectionInfo(this.ClickType, this.ClickIndex, this);
				this.RemoveConnection(removeInfo, default(ConnectionInfo));
			}
			// After recording the ancestor, the other node is called back with its own ClickType
			// of OutputFlow, so it adds this node to its successors. The OutputFlow branch below
			// does not call back, which ends the handshake.
			FlowInput.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
			node.AssignNode(this);
		}
		else if (this.ClickType == ClickedKnobType.InputVariable) //If it was an input variable knob, try to connect the variable output
		{
			//If the selected node was not an output variable, do nothing
			if (node.ClickType != ClickedKnobType.OutputVariable)
				return;

			//Gets the selected variable connection info and type
			ConnectionInfo varInfo = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
			// The type is checked before any existing link is removed, so dropping an incompatible
			// variable keeps the current connection.
			VarTypes nodeType = node.InputType(varInfo);

			//If the selected variable type is incompatible with this knob
			if (nodeType != VarTypes.Vector && nodeType != VarTypes.GameObject && nodeType != VarTypes.String)
				return;

			//If it was already assigned, remove existing connection
			if (this.TargetSpotNode.Ancestor.Node != null)
			{
				ConnectionInfo removeInfo = new ConnectionInfo(this.ClickType, this.ClickIndex, this);
				RemoveConnection(removeInfo, default(ConnectionInfo));
			}

			//Assign variable
			this.TargetSpotNode.Ancestor = varInfo;
			// The stored type decides which getter GetInstructions calls: GetVector, GetObject or
			// GetString.
			this.TargetSpotNode.Type = nodeType;

			//Assign the other side
			node.AssignNode(this);
		}
		else if (this.ClickType == ClickedKnobType.OutputFlow)
		{
			//If the selected node was not an input flow, do nothing
			if (node.ClickType != ClickedKnobType.InputFlow)
				return;

			//Assign
			this.FlowOutput.Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
		}
	}

	/// <summary>
	/// Removes a connection from this node and/or an auxiliary
	/// </summary>
	/// <param name="info">Information of the knob to remove</param>
	/// <param name="auxInfo">Auxiliary information, used for removing a specific knob in flow, or the connection if the type of knob at specified index is "auxilary"</param>
	/// <returns>Returns the original information class to represent what the connection was, or empty if nothing was removed</returns>
	public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
	{
		// An empty info is returned when there was nothing to remove.
		ConnectionInfo returnInfo = new ConnectionInfo();

		//Handles input knobs
		if (info.ConnectionType == ClickedKnobType.InputFlow)
		{
			if (this.InputFlow.Ancestor.Node == null)
				return returnInfo;

			// The ancestor is told to drop its side first. It gets this node's own info as
			// auxInfo, whose Index picks out which successor entry to remove.
			this.InputFlow.Ancestor.Node.RemoveConnection(new ConnectionInfo(this.InputFlow.Ancestor.ConnectionType, this.InputFlow.Ancestor.Index, this), info);
			// The old connection is captured before the node reference is cleared.
			returnInfo = this.InputFlow.Ancestor;
			this.InputFlow.Ancestor.Node = null;
		}
		else if (info.ConnectionType == ClickedKnobType.InputVariable) //Handles input variables
		{
			if (this.TargetSpotNode.Ancestor.Node == null)
				return returnInfo;

			this.TargetSpotNode.Ancestor.Node.RemoveConnection(new ConnectionInfo(this.TargetSpotNode.Ancestor.ConnectionType, this.TargetSpotNode.Ancestor.Index, this), info);
			returnInfo = this.TargetSpotNode.Ancestor;
			this.TargetSpotNode.Ancestor.Node = null;
		}
		else if (info.ConnectionType == ClickedKnobType.OutputFlow) //Handles output flows
		{
			//Removes output flow connection
			for (int i = 0; i < this.FlowOutput.Successors.Count; i++)
			{
				// A successor must match both the node and the knob index carried in auxInfo.
				// Every match is removed, not just the first.
				if (this.FlowOutput.Successors[i].Node == info.Node && this.FlowOutput.Successors[i].Index == auxInfo.Index)
				{
					returnInfo = this.FlowOutput.Successors[i];
					this.FlowOutput.Successors.RemoveAt(i);
					// Stepping back keeps the element that shifted into position i from being
					// skipped.
					i--;
				}
			}
		}

		return returnInfo;
	}

	/// <summary>
	/// Finds the knob of the type at index and returns a rect of its position
	/// </summary>
	/// <param name="type">What type of knob to search for (input flow, input variable, output flow, output variable)</param>
	/// <param name="ind">Index of the knob</param>
	/// <returns>Rect of the knob position. If it was not found, it returns a rect of -1, -1, 0, 0</returns>
	public override Rect GetHandleRect(ClickedKnobType type, int ind)
	{
		if (type == ClickedKnobType.InputFlow && ind == 0)
			return new Rect(this.FlowInput.InteractArea.position + this.WindowSize.position, this.FlowInput.InteractArea.size);

		if (type == ClickedKnobType.InputVariable && ind == 0)
			return new Rect(this.TargetSpotNode.InteractArea.position + this.WindowSize.position, this.TargetSpotNode.InteractArea.size);

		// There is a single output flow knob, so ind is not checked here.
		if (type == ClickedKnobType.OutputFlow)
			return new Rect(this.FlowOutput.InteractArea.position + this.WindowSize.position, this.FlowOutput.InteractArea.size);

		return base.GetHandleRect(type, ind);
	}

	/// <summary>
	/// Removes all connections
	/// </summary>
	public override void DisconnectAll()
	{
		//Input flow knob
		if (this.FlowInput.Ancestor.Node != null)
			this.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);

		//Input variable knobs
		if (this.TargetSpotNode.Ancestor.Node != null)
			this.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), ConnectionInfo.zero);

		//All output flow knobs
		if (this.FlowOutput.Successors.Count > 0)
		{
			// The loop runs over a copy because each successor's removal calls back into
			// RemoveConnection, which deletes from Successors during the loop.
			foreach (ConnectionInfo info in new List<ConnectionInfo>(this.FlowOutput.Successors))
			{
				// info describes the successor's input flow knob, so the successor clears its
				// ancestor, and that also removes the entry from this node's list.
				info.Node.RemoveConnection(info, ConnectionInfo.zero);
			}
		}
	}

	/// <summary>
	/// Serializes node knob data
	/// </summary>
	/// <returns>Node serialization data</returns>
	public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
	{
		BehaviourTreeScriptableObject.Node_Serialized data = base.SerializeNode();

		//Inputs
		data.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(this.FlowInput.InteractArea, VarTypes.Void);

		// Connections are saved by SerializationIndex. DeserializeClass looks them up as positions
		// in the nodes list, so the two orders must agree.
		if (this.FlowInput.Ancestor.Node != null)
			data.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(this.FlowInput.Ancestor.Node.SerializationIndex, this.FlowInput.Ancestor.ConnectionType, this.FlowInput.Ancestor.Index));

		//Variable inputs
		data.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
		data.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(this.TargetSpotNode.InteractArea, this.TargetSpotNode.Type);

		if (this.TargetSpotNode.Ancestor.Node != null)
			data.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(this.TargetSpotNode.Ancestor.Node.SerializationIndex, this.TargetSpotNode.Ancestor.ConnectionType, this.TargetSpotNode.Ancestor.Index));

		//Flow output
		//Output flow knob and it's successors
		data.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
		data.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(this.FlowOutput.InteractArea, VarTypes.Void);

		for (int v = 0; v < this.FlowOutput.Successors.Count; v++)
			data.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(this.FlowOutput.Successors[v].Node.SerializationIndex, this.FlowOutput.Successors[v].ConnectionType, this.FlowOutput.Successors[v].Index));

		data.ClassType = 17;
		return data;
	}

	/// <summary>
	/// Deserializes node knob data
	/// </summary>
	/// <param name="data">Node serialization data</param>
	/// <param name="nodes">List of nodes in order to assign the reference</param>
	public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
	{
		base.DeserializeClass(data, nodes);

		//Find and assign the node this node's input is connected to
		this.FlowInput.InteractArea = data.FlowInput.InteractArea;

		// Only the first saved entry is used, since an input knob holds at most one ancestor.
		if (data.FlowInput.NodeIndices.Count > 0)
		{
			this.FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
			this.FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
			this.FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
		}

		//Variable inputs
		this.TargetSpotNode.InteractArea = data.VariableInputs[0].InteractArea;
		// The saved type is restored so GetInstructions can pick the right getter without
		// reconnecting.
		this.TargetSpotNode.Type = data.VariableInputs[0].VarType;

		if (data.VariableInputs[0].NodeIndices.Count > 0)
		{
			this.TargetSpotNode.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
			this.TargetSpotNode.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
			this.TargetSpotNode.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
		}

		//Output flows
		this.FlowOutput.InteractArea = data.FlowOutputs[0].InteractArea;

		for (int a = 0; a < data.FlowOutputs[0].NodeIndices.Count; a++)
			this.FlowOutput.Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[a].ConnectionType, data.FlowOutputs[0].NodeIndices[a].Index, nodes[data.FlowOutputs[0].NodeIndices[a].NodeId]));

	}

	/// <summary>
	/// Gets the instructions from this node and all successors
	/// </summary>
	/// <param name="actor">Actor to get instructions from</param>
	/// <returns>List of AI instructions from all successor nodes to this one</returns>
	public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
	{
		// This node's instruction goes after whatever the base returns and before any successor's
		// instructions.
		List<EnemyActor.AIInstruction> nodeInstr = base.GetInstructions(actor);

		// With no variable connected, no melee instruction is added, but successors are still
		// visited.
		if (this.TargetSpotNode.Ancestor.Node != null)
		{
			if (this.TargetSpotNode.Type == VarTypes.Vector)
			{
				//Gets the vector from the ancestor
				Vector2 targetPos = (this.TargetSpotNode.Ancestor.Node as IVariableOutput).GetVector(this.TargetSpotNode.Ancestor.Index, actor);

				//Add
				nodeInstr.Add(new EnemyActor.AIInstruction
				{
					Target = targetPos,
					Type = EnemyActor.ActionTypes.Melee
				});
			}
			else if (this.TargetSpotNode.Type == VarTypes.GameObject)
			{
				//Gets the game object from the ancestor
				GameObject targetPos = (this.TargetSpotNode.Ancestor.Node as IVariableOutput).GetObject(this.TargetSpotNode.Ancestor.Index, actor);

				// A missing object produces no instruction at all.
				if (targetPos != null)
				{
					//Add
					nodeInstr.Add(new EnemyActor.AIInstruction
					{
						Target = targetPos.transform.position,
						Type = EnemyActor.ActionTypes.Melee
					});
				}
			}
			else if (this.TargetSpotNode.Type == VarTypes.String)
			{
				//Gets the string from the ancestor
				string targetWaypoint = (this.TargetSpotNode.Ancestor.Node as IVariableOutput).GetString(this.TargetSpotNode.Ancestor.Index, actor);

				//Find waypoint
				NavigationMesh2D.Waypoint point = actor.BattleArena.NavMesh.GetWaypointByName(targetWaypoint);

				//If found
				if (point != null)
				{
					//Add
					nodeInstr.Add(new EnemyActor.AIInstruction
					{
						WaypointName = targetWaypoint,
						Target = point.Position,
						Type = EnemyActor.ActionTypes.Melee
					});
				}
				else //Otherwise just add the ai instruction with the name
				{
					//Add
					nodeInstr.Add(new EnemyActor.AIInstruction
					{
						WaypointName = targetWaypoint,
						Type = EnemyActor.ActionTypes.Melee
					});
				}
			}
		}

		//Calls the function on all of this node's successors
		for (int i = 0; i < this.FlowOutput.Successors.Count; i++)
		{
			// Successors run in connection order, each adding its whole subtree before the next
			// one. Null or empty results are skipped.
			List<EnemyActor.AIInstruction> tempInstructions = this.FlowOutput.Successors[i].Node.GetInstructions(actor);
			if (tempInstructions != null && tempInstructions.Count > 0)
				nodeInstr.AddRange(tempInstructions);
		}

		return nodeInstr;
	}

	public void SetInput(int ind, string inp, EnemyActor act)
	{

	}

	public void SetInput(int ind, GameObject inp, EnemyActor act)
	{

	}

	public void SetInput(int ind, Vector2 inp, EnemyActor act)
	{

	}

	public void SetInput(int ind, float inp, EnemyActor act)
	{

	}

	public void SetInput(int ind, int inp, EnemyActor act)
	{

	}

	public void SetInput(int ind, bool inp, EnemyActor act)
	{

	}
}
