/*
 * Implements a behaviour tree graph node that compares one or two connected input variables and
 * sends control down either a Then or an Else flow output. It also offers the comparison result as
 * a bool variable output. In the editor, the click-check methods record which knob the mouse hit
 * in ClickType and ClickIndex. AssignNode and RemoveConnection then read that state to wire or
 * unwire links at both ends. Links are saved as serialization indices and rebuilt from a node
 * list. At run time, GetInstructions evaluates the comparison once and collects instructions from
 * the successors on the chosen branch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using VarTypes = NodeBase.VarTypes;

public class ComparisonNode : NodeBase, IVariableInput, IVariableOutput, IFlowInput, IFlowOutput
{
	/// <summary>
	/// BoolVariable and IsNull read only the first variable input. Every other kind compares input
	/// 1 against input 2.
	/// </summary>
	public enum ComparisonType {BoolVariable, Equals, IsGreater, IsEqualOrGreater, IsEqualOrLesser, IsLesser, IsNull };
	public ComparisonType Type;

	/// <summary>
	/// Input 1 and input 2 start untyped. The output is always Bool, since it carries the
	/// comparison result.
	/// </summary>
	public ComparisonNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
	{
		NodeName = "If-Then-Else (Bool)";
		WindowSize = new Rect(pos.x, pos.y, 230, 130f);
		VarKnobTexture = varTex;
		FlowKnobTexture = flowTex;
		VariableInput1 = new InputVariableKnob();
		VariableInput2 = new InputVariableKnob();
		VariableOutput = new OutputVariableKnob();
		FlowInput = new InputFlowKnob();
		FlowOutputThen = new OutputFlowKnob();
		FlowOutputElse = new OutputFlowKnob();
		// A value of -1 means no knob has been hit yet. The click checks set a real index before
		// AssignNode uses it.
		ClickIndex = -1;
		VariableOutput.Type = VarTypes.Bool;
		// Each input stays Void until AssignNode copies the upstream output's type into it. Both
		// comparison helpers return false while the two input types differ.
		VariableInputs[0].Type = VarTypes.Void;
		VariableInputs[1].Type = VarTypes.Void;
	}

	/// <summary>
	/// The VariableInputs, VariableOutputs and OutputFlow arrays are rebuilt on each access in a
	/// fixed order. ClickIndex and ConnectionInfo.Index are positions in these arrays.
	/// </summary>
	public OutputVariableKnob[] VariableOutputs
	{
		get { return new OutputVariableKnob[]{ VariableOutput };}
	}
	public Texture2D VarKnobTexture {get;set;}

	public InputVariableKnob[] VariableInputs
	{
		get { return new InputVariableKnob[]{ VariableInput1, VariableInput2 }; }
	}

	/// <summary>
	/// Index 0 is the Then branch and index 1 is the Else branch. RemoveConnection and
	/// GetHandleRect rely on this order.
	/// </summary>
	public OutputFlowKnob[] OutputFlow
	{
		get { return new OutputFlowKnob[] { FlowOutputThen, FlowOutputElse }; }
	}
	public Texture2D FlowKnobTexture { get; set; }

	public InputFlowKnob InputFlow
	{
		get { return FlowInput; }
	}

	public InputFlowKnob FlowInput; 
	public OutputFlowKnob FlowOutputThen;
	public OutputFlowKnob FlowOutputElse;
	public InputVariableKnob VariableInput1, VariableInput2;
	public OutputVariableKnob VariableOutput;

	/// <summary>
	/// Tests the knobs in order (flow input, input 1, input 2) and stops at the first hit. It
	/// stores the knob kind and index for the AssignNode call that follows.
	/// </summary>
	public override bool CheckInputKnobClick(Vector2 mousePos)
	{
		// Knob areas are relative to the node window. For example, a mouse at (150, 220) over a
		// window at (100, 200) is tested as (50, 20).
		Vector2 lMousePos = mousePos;
		lMousePos.x -= WindowSize.x;
		lMousePos.y -= WindowSize.y;
		if (FlowInput.InteractArea.Contains(lMousePos))
		{
			ClickType = ClickedKnobType.InputFlow;
			ClickIndex = 0;
			return true;
		}
		else if (VariableInput1.InteractArea.Contains(lMousePos))
		{
			ClickType = ClickedKnobType.InputVariable;
			ClickIndex = 0;
			return true;
		}
		else if (Comparison != ComparisonType.BoolVariable && Comparison != ComparisonType.IsNull)
		{
			// Input 2 can only be clicked while the current comparison uses two operands, so
			// BoolVariable and IsNull never hand it out.
			if (VariableInput2.InteractArea.Contains(lMousePos))
			{
				ClickType = ClickedKnobType.InputVariable;
				ClickIndex = 1;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Does the same as the input check, but for the bool output at index 0, Then at flow index 0
	/// and Else at flow index 1.
	/// </summary>
	public override bool CheckOutputKnobClick(Vector2 mousePos)
	{
		Vector2 lMousePos = mousePos;
		lMousePos.x -= WindowSize.x;
		lMousePos.y -= WindowSize.y;
		if (VariableOutput.InteractArea.Contains(lMousePos))
		{
			ClickType = ClickedKnobType.OutputVariable;
			ClickIndex = 0;
			return true;
		}
		else if (FlowOutputThen.InteractArea.Contains(lMousePos))
		{
			ClickType = ClickedKnobType.OutputFlow;
			ClickIndex = 0;
			return true;
		}
		else if (FlowOutputElse.InteractArea.Contains(lMousePos))
		{
			ClickType = ClickedKnobType.OutputFlow;
			ClickIndex = 1;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both nodes must already hold their clicked knob in ClickType and ClickIndex. Only matching
	/// pairs link: flow to flow, variable to variable, input to output. Any other pairing does
	/// nothing.
	/// </summary>
	public override void AssignNode(NodeBase node)
	{
		if (ClickType == ClickedKnobType.InputFlow && node.ClickType == ClickedKnobType.OutputFlow)
		{
			// An input holds a single ancestor, so any existing link is first removed at both ends
			// before the new one is stored.
			if (FlowInput.Ancestor.Node != null)
			{
				RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
			}
			FlowInput.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
			// The input end calls AssignNode on the output node so that node records this node as
			// a successor. The output branches below make no call back, which keeps the exchange
			// to one round trip.
			node.AssignNode(this);
		}
		else if (ClickType == ClickedKnobType.InputVariable && node.ClickType == ClickedKnobType.OutputVariable)
		{
			if (VariableInputs[ClickIndex].Ancestor.Node != null)
			{
				RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
			}
			VariableInputs[ClickIndex].Ancestor = new ConnectionInfo(ClickedKnobType.OutputVariable, node.ClickIndex, node);
			// The input takes its type from the upstream node's InputType for the output index it
			// is linked to.
			VariableInputs[ClickIndex].Type = node.InputType(VariableInputs[ClickIndex].Ancestor);
			node.AssignNode(this);
		}
		else if (ClickType == ClickedKnobType.OutputFlow && node.ClickType == ClickedKnobType.InputFlow)
		{
			// An output can hold many successors, so new links are appended and nothing is
			// replaced.
			OutputFlow[ClickIndex].Successors.Add(new ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));
		}
		else if (ClickType == ClickedKnobType.OutputVariable && node.ClickType == ClickedKnobType.InputVariable)
		{
			VariableOutput.Successors.Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));
		}
	}

	/// <summary>
	/// Removes one link and returns the ConnectionInfo that was removed. If nothing matched, it
	/// returns a default ConnectionInfo. For inputs, info.Index selects the knob. For outputs, a
	/// successor must match both info.Node and auxInfo.Index.
	/// </summary>
	public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
	{
		ConnectionInfo lClone = new ConnectionInfo();
		switch (info.ConnectionType)
		{
			case ClickedKnobType.InputFlow:
				{
					if (FlowInput.Ancestor.Node != null)
					{
						// The ancestor is told to drop its successor entry for this node. The
						// current info is passed as its aux argument so it can match this input's
						// index.
						FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
						lClone = FlowInput.Ancestor;
						FlowInput.Ancestor.Node = null;
					}
				}
				break;
			case ClickedKnobType.InputVariable:
				{
					if (VariableInputs[info.Index].Ancestor.Node != null)
					{
						VariableInputs[info.Index].Ancestor.Node.RemoveConnection(new ConnectionInfo(VariableInputs[info.Index].Ancestor.ConnectionType, VariableInputs[info.Index].Ancestor.Index, this), info);
						lClone = VariableInputs[info.Index].Ancestor;
						VariableInputs[info.Index].Ancestor.Node = null;
						// An unlinked input goes back to Void, so comparisons using it return
						// false until it is linked again.
						VariableInputs[info.Index].Type = VarTypes.Void;
					}
				}
				break;
			case ClickedKnobType.OutputFlow:
				{
					// Every matching entry is removed. If several match, the one returned is the
					// last one removed.
					for (int i = 0; i < OutputFlow[info.Index].Successors.Count; i++)
					{

						if (OutputFlow[info.Index].Successors[i].Node == info.Node)
						{
							if (OutputFlow[info.Index].Successors[i].Index == auxInfo.Index)
							{
								lClone = OutputFlow[info.Index].Successors[i];
								OutputFlow[info.Index].Successors.RemoveAt(i);
								// Steps back after RemoveAt so the entry that slid into position i
								// is also tested.
								i--;
							}
						}
					}
				}
				break;
			case ClickedKnobType.OutputVariable:
				{
					// There is only one variable output, so any other index removes nothing.
					if (info.Index == 0)
					{
						for (int i = 0; i < VariableOutput.Successors.Count; i++)
						{
							if (VariableOutput.Successors[i].Node == info.Node)
							{
								if (VariableOutput.Successors[i].Index == auxInfo.Index)
								{
									lClone = VariableOutput.Successors[i];
									VariableOutput.Successors.RemoveAt(i);
									i--;
								}
							}
						}
					}
				}
				break;
		}
		return lClone;
	}

	/// <summary>
	/// Converts the requested knob's local area to global coordinates for drawing links. Any
	/// non-zero variable input index maps to input 2. Unknown kinds fall back to the base class.
	/// </summary>
	public override Rect GetHandleRect(ClickedKnobType type, int ind)
	{
		if (type == ClickedKnobType.InputFlow && ind == 0)
		{
			return TransformToGlobal(FlowInput.InteractArea);
		}
		else if (type == ClickedKnobType.InputVariable)
		{
			if (ind == 0)
				return TransformToGlobal(VariableInput1.InteractArea);
			else
				return TransformToGlobal(VariableInput2.InteractArea);
		}
		else if(type == ClickedKnobType.OutputFlow)
		{
			return TransformToGlobal(OutputFlow[ind].InteractArea);
		}
		else if (type == ClickedKnobType.OutputVariable)
		{
			return TransformToGlobal(VariableOutput.InteractArea);
		}
		return base.GetHandleRect(type, ind);
	}

	/// <summary>
	/// Reports the type of this node's output at info.Index. Output 0 is the bool result and any
	/// other index is Void.
	/// </summary>
	public override VarTypes InputType(ConnectionInfo info)
	{
		if (info.Index == 0)
			return VariableOutput.Type;
		else 
			return VarTypes.Void;
	}

	/// <summary>
	/// The input links are cleared through this node's RemoveConnection. Each output link is
	/// cleared by asking the successor to drop its input.
	/// </summary>
	public override void DisconnectAll()
	{
		if (FlowInput.Ancestor.Node != null)
		{
			RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), FlowInput.Ancestor);
		}
		if (VariableInput1.Ancestor.Node != null)
		{
			RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), VariableInput1.Ancestor);
		}
		if (VariableInput2.Ancestor.Node != null)
		{
			RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 1, null), VariableInput2.Ancestor);
		}
		if(FlowOutputThen.Successors.Count > 0)
		{
			// Loops from the end because, when the successor acts as this class does, its removal
			// calls back into RemoveConnection here and shortens this list during the loop.
			for (int i = FlowOutputThen.Successors.Count - 1; i >= 0; i--)
			{
				ConnectionInfo lInfo = FlowOutputThen.Successors[i];
				lInfo.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, lInfo.Index, this), lInfo);
			}
		}
		if (FlowOutputElse.Successors.Count > 0)
		{
			for (int i = FlowOutputElse.Successors.Count - 1; i >= 0; i--)
			{
				ConnectionInfo lInfo = FlowOutputElse.Successors[i];
				lInfo.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, lInfo.Index, this), lInfo);
			}
		}
		if (VariableOutput.Successors.Count > 0)
		{
			for (int i = VariableOutput.Successors.Count - 1; i >= 0; i--)
			{
				ConnectionInfo lInfo = VariableOutput.Successors[i];
				lInfo.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, lInfo.Index, this), lInfo);
			}
		}
	}

	/// <summary>
	/// Saves each knob's area and type. Links are stored as the SerializationIndex of the other
	/// node plus the connection kind and index. That lets DeserializeClass resolve them again
	/// through a node list.
	/// </summary>
	public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
	{
		BehaviourTreeScriptableObject.Node_Serialized lSerialized = base.SerializeNode();
		lSerialized.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
		if (FlowInput.Ancestor.Node != null)
		{
			lSerialized.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
		}

		// The slot counts (two variable inputs, two flow outputs, one variable output) and their
		// order are what DeserializeClass reads back by position.
		lSerialized.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[2];
		lSerialized.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(VariableInput1.InteractArea, VariableInput1.Type);
		if (VariableInput1.Ancestor.Node != null)
		{
			lSerialized.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VariableInput1.Ancestor.Node.SerializationIndex, VariableInput1.Ancestor.ConnectionType, VariableInput1.Ancestor.Index));
		}
		lSerialized.VariableInputs[1] = new BehaviourTreeScriptableObject.IO_Serialized(VariableInput2.InteractArea, VariableInput2.Type);
		if (VariableInput2.Ancestor.Node != null)
		{
			lSerialized.VariableInputs[1].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VariableInput2.Ancestor.Node.SerializationIndex, VariableInput2.Ancestor.ConnectionType, VariableInput2.Ancestor.Index));
		}
		
		lSerialized.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[2];
		lSerialized.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(FlowOutputThen.InteractArea, VarTypes.Void);
		for (int i = 0; i < FlowOutputThen.Successors.Count; i++)
		{
			lSerialized.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowOutputThen.Successors[i].Node.SerializationIndex, FlowOutputThen.Successors[i].ConnectionType, FlowOutputThen.Successors[i].Index));
		}
		lSerialized.FlowOutputs[1] = new BehaviourTreeScriptableObject.IO_Serialized(FlowOutputElse.InteractArea, VarTypes.Void);
		for (int i = 0; i < FlowOutputElse.Successors.Count; i++)
		{
			lSerialized.FlowOutputs[1].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowOutputElse.Successors[i].Node.SerializationIndex, FlowOutputElse.Successors[i].ConnectionType, FlowOutputElse.Successors[i].Index));
		}

		lSerialized.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
		lSerialized.VariableOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(VariableOutput.InteractArea, VariableOutput.Type);
		for (int i = 0; i < VariableOutput.Successors.Count; i++)
		{
			lSerialized.VariableOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VariableOutput.Successors[i].Node.SerializationIndex, VariableOutput.Successors[i].ConnectionType, VariableOutput.Successors[i].Index));
		}

		// The comparison kind is saved so the loaded node evaluates the same test.
		lSerialized.ComparisonType = Comparison;

		lSerialized.ClassType = (int)BehaviourTreeScriptableObject.NodeType.ComparisonNode;

		return lSerialized;
	}

	/// <summary>
	/// Expects data in the layout SerializeNode writes. Every node must already exist in nodes,
	/// because links are looked up by NodeId.
	/// </summary>
	public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
	{
		base.DeserializeClass(data, nodes);
		FlowInput.InteractArea = data.FlowInput.InteractArea;
		if (data.FlowInput.NodeIndices.Count > 0)
		{
			// An input restores at most one ancestor, the first recorded entry.
			FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
			FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
			FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
		}
		VariableInput1.InteractArea = data.VariableInputs[0].InteractArea;
		VariableInput1.Type = data.VariableInputs[0].VarType;
		VariableInput2.InteractArea = data.VariableInputs[1].InteractArea;
		VariableInput2.Type = data.VariableInputs[1].VarType;
		if (data.VariableInputs[0].NodeIndices.Count > 0)
		{
			VariableInput1.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
			VariableInput1.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
			VariableInput1.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
		}
		if (data.VariableInputs[1].NodeIndices.Count > 0)
		{
			VariableInput2.Ancestor.Node = nodes[data.VariableInputs[1].NodeIndices[0].NodeId];
			VariableInput2.Ancestor.ConnectionType = data.VariableInputs[1].NodeIndices[0].ConnectionType;
			VariableInput2.Ancestor.Index = data.VariableInputs[1].NodeIndices[0].Index;
		}
		FlowOutputThen.InteractArea = data.FlowOutputs[0].InteractArea;
		FlowOutputElse.InteractArea = data.FlowOutputs[1].InteractArea;

		for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
		{
			FlowOutputThen.Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[i].ConnectionType, data.FlowOutputs[0].NodeIndices[i].Index, nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
		}
		for (int i = 0; i < data.FlowOutputs[1].NodeIndices.Count; i++)
		{
			FlowOutputElse.Successors.Add(new ConnectionInfo(data.FlowOutputs[1].NodeIndices[i].ConnectionType, data.FlowOutputs[1].NodeIndices[i].Index, nodes[data.FlowOutputs[1].NodeIndices[i].NodeId]));
		}
		VariableOutput.InteractArea = data.VariableOutputs[0].InteractArea;
		VariableOutput.Type = data.VariableOutputs[0].VarType;
		for (int i = 0; i < data.VariableOutputs[0].NodeIndices.Count; i++)
		{
			VariableOutput.Successors.Add(new ConnectionInfo(data.VariableOutputs[0].NodeIndices[i].ConnectionType, data.VariableOutputs[0].NodeIndices[i].Index, nodes[data.VariableOutputs[0].NodeIndices[i].NodeId]));
		}
		// Comparison is restored last, after all knobs and links.
		Comparison = data.ComparisonType;
	}

	/// <summary>
	/// Starts from the base instructions and appends the chosen branch's successors' instructions
	/// in successor order. The comparison is evaluated once per call, before any branch is visited.
	/// </summary>
	public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
	{
		List<EnemyActor.AIInstruction> inst = base.GetInstructions(actor);
		if (EvaluateComparison(actor))
		{
			for (int i = 0; i < FlowOutputThen.Successors.Count; i++)
			{
				List<EnemyActor.AIInstruction> lLast = FlowOutputThen.Successors[i].Node.GetInstructions(actor);
				// Successors that yield null or an empty list add nothing.
				if (lLast != null && lLast.Count > 0)
				{
					inst.AddRange(lLast);
				}
			}
		}
		else
		{
			for(int i = 0; i < FlowOutputElse.Successors.Count; i++)
			{
				List<EnemyActor.AIInstruction> lLast = FlowOutputElse.Successors[i].Node.GetInstructions(actor);
				if (lLast != null && lLast.Count > 0)
				{
					inst.AddRange(lLast);
				}
			}
		}
		return inst;
	}

	/// <summary>
	/// Returns false for any case that can't be evaluated. That covers an unlinked input, a
	/// non-Bool input 1 under BoolVariable, and mismatched operand types.
	/// </summary>
	public bool EvaluateComparison(EnemyActor actor)
	{
		switch (Comparison)
		{
			case ComparisonType.BoolVariable:
				{
					// The bool is read from the upstream output this input is linked to, selected
					// by the ancestor's index.
					if (VariableInput1.Type == VarTypes.Bool && VariableInput1.Ancestor.Node != null)
					{
						return (VariableInput1.Ancestor.Node as IVariableOutput).GetBool(VariableInput1.Ancestor.Index, actor);
					}
				}
				break;
			case ComparisonType.Equals:
				return EqualityTest(actor);
			case ComparisonType.IsEqualOrGreater:
				return EqualOrGreaterTest(actor);
			case ComparisonType.IsEqualOrLesser:
				return EqualOrLesserTest(actor);
			case ComparisonType.IsGreater:
				// Greater and lesser are built from the inclusive tests. For example, 3 > 2 is
				// (3 >= 2) && !(3 <= 2), which is true. Because the helpers return false when input
				// types differ, the combined forms return false in that case.
				return EqualOrGreaterTest(actor) && !EqualOrLesserTest(actor);
			case ComparisonType.IsLesser:
				return EqualOrLesserTest(actor) && !EqualOrGreaterTest(actor);
			case ComparisonType.IsNull:
				{
					if (VariableInput1.Ancestor.Node != null)
					{
						// GameObject is a UnityEngine.Object, so this == uses Unity's overload,
						// which also reports destroyed objects as null.
						return (VariableInput1.Ancestor.Node as IVariableOutput).GetObject(VariableInput1.Ancestor.Index, actor) == null;
					}
				}
				break;
		}
		return false;
	}

	/// <summary>
	/// Returns true only when both inputs have the same type and their values match. Void and
	/// Vector2 have no case here, so they return false.
	/// </summary>
	public bool EqualityTest(EnemyActor actor) 
	{
		if (VariableInput1.Type != VariableInput2.Type)
			return false;

		IVariableOutput GetVar1 = VariableInput1.Ancestor.Node as IVariableOutput;
		IVariableOutput GetVar2 = VariableInput2.Ancestor.Node as IVariableOutput;
		int index1 = VariableInput1.Ancestor.Index;
		int index2 = VariableInput2.Ancestor.Index;

		switch (VariableInput1.Type)
		{
			case VarTypes.Bool:
				return GetVar1.GetBool(index1, actor) == GetVar2.GetBool(index2, actor);
			case VarTypes.Float:
				// Floats are compared with a tolerance, so 0.1f + 0.2f and 0.3f count as equal.
				return Mathf.Approximately(GetVar1.GetFloat(index1, actor), GetVar2.GetFloat(index2, actor));
			case VarTypes.GameObject:
				return GetVar1.GetObject(index1, actor) == GetVar2.GetObject(index2, actor);
			case VarTypes.Int:
				return GetVar1.GetInt(index1, actor) == GetVar2.GetInt(index2, actor);
			case VarTypes.String:
				string lHalf1 = GetVar1.GetString(index1, actor);
				string lHalf2 = GetVar2.GetString(index2, actor);
				// A null string is treated as empty and both sides are lower-cased first. For
				// example, "Door" and "door" are equal, and null equals "".
				lHalf1 = lHalf1 != null ? lHalf1.ToLower() : string.Empty;
				lHalf2 = lHalf2 != null ? lHalf2.ToLower() : string.Empty;
				return string.Compare(lHalf1, lHalf2) == 0;
		}
		return false;
	}
	/// <summary>
	/// Returns true when input 1 is at least input 2. GameObject, Vector2 and mismatched types
	/// return false.
	/// </summary>
	public bool EqualOrGreaterTest(EnemyActor act) 
	{
		if (VariableInput1.Type != VariableInput2.Type)
			return false;

		IVariableOutput GetVar1 = VariableInput1.Ancestor.Node as IVariableOutput;
		IVariableOutput GetVar2 = VariableInput2.Ancestor.Node as IVariableOutput;
		int index1 = VariableInput1.Ancestor.Index;
		int index2 = VariableInput2.Ancestor.Index;

		switch (VariableInput1.Type)
		{
			case VarTypes.Bool:
				// Bools order false before true, so the result is false only when input 1 is false
				// and input 2 is true.
				if (GetVar1.GetBool(index1, act) == true)
					return true;
				else if (GetVar2.GetBool(index2, act) == false)
					return true;
				break;
			case VarTypes.Float:
				return GetVar1.GetFloat(index1, act) >= GetVar2.GetFloat(index2, act);
			case VarTypes.Int:
				return GetVar1.GetInt(index1, act) >= GetVar2.GetInt(index2, act);
			case VarTypes.String:
				// Case-insensitive, so "apple" >= "APPLE" is true. Per string.Compare, a null
				// string sorts before any non-null string.
				return string.Compare(GetVar1.GetString(index1, act), GetVar2.GetString(index2, act), true) >= 0;
		}
		return false;
	}
	/// <summary>
	/// This is the mirror of EqualOrGreaterTest, with the same type rules, and returns true when
	/// input 1 is at most input 2.
	/// </summary>
	public bool EqualOrLesserTest(EnemyActor act) 
	{
		if (VariableInput1.Type != VariableInput2.Type)
			return false;

		IVariableOutput GetVar1 = VariableInput1.Ancestor.Node as IVariableOutput;
		IVariableOutput GetVar2 = VariableInput2.Ancestor.Node as IVariableOutput;
		int index1 = VariableInput1.Ancestor.Index;
		int index2 = VariableInput2.Ancestor.Index;

		switch (VariableInput1.Type)
		{
			case VarTypes.Bool:
				// Here the result is false only when input 1 is true and input 2 is false.
				if (GetVar1.GetBool(index1, act) == false)
					return true;
				else if (GetVar2.GetBool(index2, act) == true)
					return true;
				break;
			case VarTypes.Float:
				return GetVar1.GetFloat(index1, act) <= GetVar2.GetFloat(index2, act);
			case VarTypes.Int:
				return GetVar1.GetInt(index1, act) <= GetVar2.GetInt(index2, act);
			case VarTypes.String:
				return string.Compare(GetVar1.GetString(index1, act), GetVar2.GetString(index2, act), true) <= 0;
		}
		return false;
	}

	/// <summary>
	/// After the base class adjusts types, the output is forced back to Bool, because it always
	/// carries the comparison result.
	/// </summary>
	public override void FixVariableTypes()
	{
		base.FixVariableTypes();
		VariableOutput.Type = VarTypes.Bool;
	}

	/// <summary>
	/// The output index is ignored. Each call runs the comparison again against the given actor.
	/// </summary>
	public bool GetBool(int index, EnemyActor actor)
	{
		return EvaluateComparison(actor);
	}
	public int GetInt(int index, EnemyActor actor)
	{
		// A true result reads as 1 and a false result as 0, so an int or float consumer sees the
		// comparison as a number.
		return EvaluateComparison(actor) ? 1 : 0;
	}
	public float GetFloat(int index, EnemyActor actor)
	{
		return EvaluateComparison(actor) ? 1 : 0;
	}
	/// <summary>
	/// The vector, object and string outputs carry no result and return default values.
	/// </summary>
	public Vector2 GetVector(int index, EnemyActor actor)
	{
		return Vector2.zero;
	}
	public GameObject GetObject(int index, EnemyActor actor)
	{
		return null;
	}
	public string GetString(int index, EnemyActor actor)
	{
		return string.Empty;
	}

	/// <summary>
	/// This node has no settable inputs, so every SetInput overload does nothing.
	/// </summary>
	public void SetInput(int ind, bool inp, EnemyActor act) {}
	public void SetInput(int ind, int inp, EnemyActor act) {}
	public void SetInput(int ind, float inp, EnemyActor act) {}
	public void SetInput(int ind, Vector2 inp, EnemyActor act) {}
	public void SetInput(int ind, string inp, EnemyActor act) {}
	public void SetInput(int ind, GameObject inp, EnemyActor act) {}

	/// <summary>
	/// Selects the test EvaluateComparison runs. It also decides whether input 2 can be clicked and
	/// is stored on serialization.
	/// </summary>
	public ComparisonType Comparison;
}
