/*
 * Gives a behaviour-tree editor node one flow input plus arrays of flow outputs, variable inputs
 * and variable outputs, and handles clicking, linking, unlinking, handle lookup and saving for
 * them. A click test records the hit knob in ClickType and ClickIndex. AssignNode on the input
 * side then reads both nodes' recorded clicks, stores the ancestor, and calls back into the other
 * node so its output knob records the successor. RemoveConnection and DisconnectAll undo links
 * from either end by calling across to the linked node. SerializeNode stores links as node
 * indices, and DeserializeClass resolves them against a node list.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodeBaseIO : NodeBase, IFlowInput, IFlowOutput, IVariableInput, IVariableOutput
{
    public NodeBaseIO(BehaviourTreeScriptableObject tree, int id)
        : base(tree, id) { }

    /*********Settable Stuff************/
    public Texture2D FlowKnobTexture { get; set; }
    public Texture2D VarKnobTexture { get; set; }

    /*********Implementations for input and output knobs************/
    public InputFlowKnob InputFlow => FlowInput;
    /// <summary>
    /// The getters swap a null knob array for an empty one and keep it, so loops over OutputFlow,
    /// VariableInputs and VariableOutputs run zero times on a node with no knobs of that kind
    /// instead of throwing.
    /// </summary>
    public OutputFlowKnob[] OutputFlow
    {
        get
        {
            if (FlowOutput == null)
            {
                FlowOutput = new OutputFlowKnob[0];
            }
            return FlowOutput;
        }
    }
    public InputVariableKnob[] VariableInputs
    {
        get
        {
            if (InputVariables == null)
            {
                InputVariables = new InputVariableKnob[0];
            }
            return InputVariables;
        }
    }
    public OutputVariableKnob[] VariableOutputs
    {
        get
        {
            if (OutputVariables == null)
            {
                OutputVariables = new OutputVariableKnob[0];
            }
            return OutputVariables;
        }
    }

    /*********Member variables************/
    public InputFlowKnob FlowInput;
    /// <summary>
    /// These are the raw arrays behind the lazy getters above; they stay null until a subclass sets
    /// them or a getter first runs.
    /// </summary>
    public OutputFlowKnob[] FlowOutput;
    public InputVariableKnob[] InputVariables;
    public OutputVariableKnob[] OutputVariables;

    /*********Member functions************/
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Subtracting the window's top-left corner turns the editor mouse position into node-local
        // space, where the InteractArea rectangles are kept; a click at (210, 130) on a window at
        // (200, 100) is tested as (10, 30).
        Vector2 inputFlowMousePos = mousePos;
        inputFlowMousePos.x -= WindowSize.x;
        inputFlowMousePos.y -= WindowSize.y;

        // The flow input is tested before the variable inputs, so the flow knob wins where areas
        // overlap; on a hit, ClickType and ClickIndex stay set for a following AssignNode.
        if (FlowInput.InteractArea.Contains(inputFlowMousePos))
        {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
            return true;
        }

        for (int i = 0; i < VariableInputs.Length; ++i)
        {
            if (VariableInputs[i].InteractArea.Contains(inputFlowMousePos))
            {
                ClickType = ClickedKnobType.InputVariable;
                ClickIndex = i;
                return true;
            }
        }

        // On a miss, ClickType and ClickIndex keep whatever an earlier click left in them.
        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 inputFlowMousePos = mousePos;
        inputFlowMousePos.x -= WindowSize.x;
        inputFlowMousePos.y -= WindowSize.y;

        // Flow outputs are checked before variable outputs, and the first knob whose area holds
        // the point sets ClickType and puts its array position in ClickIndex.
        for (int i = 0; i < OutputFlow.Length; ++i)
        {
            if (OutputFlow[i].InteractArea.Contains(inputFlowMousePos))
            {
                ClickType = ClickedKnobType.OutputFlow;
                ClickIndex = i;
                return true;
            }
        }

        for (int i = 0; i < VariableOutputs.Length; ++i)
        {
            if (VariableOutputs[i].InteractArea.Contains(inputFlowMousePos))
            {
                ClickType = ClickedKnobType.OutputVariable;
                ClickIndex = i;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// This is called on this node with the other end passed as node, and both nodes must already
    /// hold their clicked knob; any pairing other than flow-to-flow or variable-to-variable in the
    /// matching direction returns without changes.
    /// </summary>
    public override void AssignNode(NodeBase node)
    {
        //assign ancestor and successor to either flow or variable array
        switch (ClickType)
        {
            case ClickedKnobType.InputFlow:
                {
                    if (node.ClickType != ClickedKnobType.OutputFlow)
                    {
                        return;
                    }

                    //if already has an input flow, has to remove that connection first
                    if (FlowInput.Ancestor.Node != null)
                    {
                        // An input holds one ancestor, so the old link is cut from both sides
                        // before the new one is stored; the Node in this info is left null because
                        // the input cases of RemoveConnection never read it.
                        RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, null), ConnectionInfo.zero);
                    }

                    FlowInput.Ancestor = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                    // Calling back lets the other node's output case append this node as a
                    // successor, which completes the two-way link.
                    node.AssignNode(this);
                }
                break;
            case ClickedKnobType.InputVariable:
                {
                    if (node.ClickType != ClickedKnobType.OutputVariable)
                    {
                        return;
                    }

                    //check variable support
                    ConnectionInfo tempInfo = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                    // The other node reports the type of its clicked output variable, and that
                    // type is AND-ed with this input's VarPossibility bit mask; a type value of 4
                    // passes a mask of 5 but fails a mask of 3.
                    VarTypes possibleType = node.InputType(tempInfo);
                    if (((int)possibleType & VariableInputs[ClickIndex].VarPossibility) == 0)
                    {
                        return;
                    }

                    //if already has an input variable in this slot, has to remove that connection first
                    if (VariableInputs[ClickIndex].Ancestor.Node != null)
                    {
                        RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, null), ConnectionInfo.zero);
                    }

                    // The input takes on the connected output's type, which SerializeNode later
                    // saves with the knob.
                    VariableInputs[ClickIndex].Type = possibleType;
                    VariableInputs[ClickIndex].Ancestor = tempInfo;
                    node.AssignNode(this);
                }
                break;
            case ClickedKnobType.OutputFlow:
                {
                    if (node.ClickType != ClickedKnobType.InputFlow)
                    {
                        return;
                    }

                    // The output cases only append and do not call back, because the input side
                    // stores its own ancestor before calling here; an output knob can hold any
                    // number of successors.
                    OutputFlow[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));

                }
                break;
            case ClickedKnobType.OutputVariable:
                {
                    if (node.ClickType != ClickedKnobType.InputVariable)
                    {
                        return;
                    }

                    VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
                }
                break;
        }
    }

    /// <summary>
    /// Cuts one link and returns the removed entry, or ConnectionInfo.zero when nothing matched.
    /// For input cases, info names the knob on this node. For output cases, info.Node is the node
    /// to drop and auxInfo.Index is the input index on that node.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo result = ConnectionInfo.zero;

        switch (info.ConnectionType)
        {
            case ClickedKnobType.InputFlow:
                {
                    if (FlowInput.Ancestor.Node == null)
                    {
                        return result;
                    }

                    // The ancestor is told to remove its successor entry: the first info names its
                    // output knob and this node, and passing info as auxInfo supplies this input's
                    // index for the match.
                    FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
                    result = FlowInput.Ancestor;
                    // Clearing the node reference marks the input as unconnected for the null
                    // checks used throughout this class.
                    FlowInput.Ancestor.Node = null;
                }
                break;
            case ClickedKnobType.InputVariable:
                {
                    if (VariableInputs[info.Index].Ancestor.Node == null)
                    {
                        return result;
                    }

                    VariableInputs[info.Index].Ancestor.Node.RemoveConnection(new ConnectionInfo(VariableInputs[info.Index].Ancestor.ConnectionType, VariableInputs[info.Index].Ancestor.Index, this), info);
                    result = VariableInputs[info.Index].Ancestor;
                    VariableInputs[info.Index].Ancestor.Node = null;
                }
                break;
            case ClickedKnobType.OutputFlow:
                {
                    // Every flow output is scanned, not only info.Index, and each entry pointing
                    // at info.Node on input index auxInfo.Index is removed; if several match, the
                    // last one removed is returned.
                    for (int i = 0; i < OutputFlow.Length; ++i)
                    {
                        for (int j = 0; j < OutputFlow[i].Successors.Count; ++j)
                        {
                            if (OutputFlow[i].Successors[j].Node == info.Node)
                            {
                                if (OutputFlow[i].Successors[j].Index == auxInfo.Index)
                                {
                                    result = OutputFlow[i].Successors[j];
                                    OutputFlow[i].Successors.RemoveAt(j);
                                    // Stepping j back after RemoveAt revisits the slot the next
                                    // entry shifted into, so adjacent matches are not skipped.
                                    --j;
                                }
                            }
                        }
                    }
                }
                break;
            case ClickedKnobType.OutputVariable:
                {
                    // Only the output variable at info.Index is scanned, using the same node and
                    // input-index match as the flow case.
                    for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; ++i)
                    {
                        if (VariableOutputs[info.Index].Successors[i].Node == info.Node)
                        {
                            if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index)
                            {
                                result = VariableOutputs[info.Index].Successors[i];
                                VariableOutputs[info.Index].Successors.RemoveAt(i);
                                --i;
                            }
                        }
                    }
                }
                break;
        }

        return result;
    }

    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        // The base rectangle is the fallback for an unknown type or for an index at or past the
        // array length.
        Rect baseHandle = base.GetHandleRect(type, ind);

        if (type == ClickedKnobType.InputFlow)
        {
            // Knob areas are node-local, as the click tests show, so they pass through
            // TransformToGlobal before being returned as handle rectangles.
            return TransformToGlobal(FlowInput.InteractArea);
        }
        else if (type == ClickedKnobType.InputVariable)
        {
            if (ind >= VariableInputs.Length)
            {
                UnityEngine.Debug.Log("Index of handle out of bounds.");
                return baseHandle;
            }
            else
            {
                return TransformToGlobal(VariableInputs[ind].InteractArea);
            }
        }
        else if (type == ClickedKnobType.OutputFlow)
        {
            if (ind >= OutputFlow.Length)
            {
                UnityEngine.Debug.Log("Index of handle out of bounds.");
                return baseHandle;
            }
            else
            {
                return TransformToGlobal(OutputFlow[ind].InteractArea);
            }
        }
        else if (type == ClickedKnobType.OutputVariable)
        {
            if (ind >= OutputVariables.Length)
            {
                UnityEngine.Debug.Log("Index of handle out of bounds.");
                return baseHandle;
            }
            else
            {
                return TransformToGlobal(VariableOutputs[ind].InteractArea);
            }
        }

        return baseHandle;
    }

    /// <summary>
    /// A connecting input node calls this during AssignNode; info.Index picks the output variable
    /// whose Type is offered for the type check.
    /// </summary>
    public override VarTypes InputType(ConnectionInfo info)
    {
        return VariableOutputs[info.Index].Type;
    }

    /// <summary>
    /// Cuts every link this node has, in both directions, through the same RemoveConnection calls
    /// that single disconnects use.
    /// </summary>
    public override void DisconnectAll()
    {
        if (FlowInput.Ancestor.Node != null)
        {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);
        }

        //input variables
        for (int i = 0; i < VariableInputs.Length; ++i)
        {
            if (VariableInputs[i].Ancestor.Node != null)
            {
                RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, i, null), ConnectionInfo.zero);
            }
        }

        //output flows
        for (int i = 0; i < OutputFlow.Length; ++i)
        {
            if (OutputFlow[i].Successors.Count > 0)
            {
                // The successor list is copied first because each call below makes the successor
                // drop its input, which calls back into this node's RemoveConnection and deletes
                // from the live list.
                ConnectionInfo[] successors = OutputFlow[i].Successors.ToArray();
                for (int j = 0; j < successors.Length; ++j)
                {
                    ConnectionInfo ci = successors[j];
                    // The successor is told to drop its flow input at ci.Index; that removal then
                    // reaches back here to take ci off this knob.
                    ci.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, ci.Index, null), ConnectionInfo.zero);
                }
            }
        }

        //output variables
        for (int i = 0; i < VariableOutputs.Length; ++i)
        {
            if (VariableOutputs[i].Successors.Count > 0)
            {
                ConnectionInfo[] successors = VariableOutputs[i].Successors.ToArray();
                for (int j = 0; j < successors.Length; ++j)
                {
                    ConnectionInfo ci = successors[j];
                    ci.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, ci.Index, null), ConnectionInfo.zero);
                }
            }
        }
    }

    /// <summary>
    /// Links are saved as the linked node's SerializationIndex plus the knob type and index, and
    /// each end of a link saves its own side.
    /// </summary>
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized res = base.SerializeNode();

        //serialize input flow
        res.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        // An input saves at most one connection entry; an unconnected input saves an empty list.
        if (FlowInput.Ancestor.Node != null)
        {
            //add connection index
            res.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                FlowInput.Ancestor.Node.SerializationIndex,
                FlowInput.Ancestor.ConnectionType,
                FlowInput.Ancestor.Index));
        }

        //serialize input variables
        res.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableInputs.Length];
        for (int i = 0; i < VariableInputs.Length; ++i)
        {
            res.VariableInputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(VariableInputs[i].InteractArea, VariableInputs[i].Type);
            if (VariableInputs[i].Ancestor.Node != null)
            {
                //add connection index
                res.VariableInputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                    VariableInputs[i].Ancestor.Node.SerializationIndex,
                    VariableInputs[i].Ancestor.ConnectionType,
                    VariableInputs[i].Ancestor.Index));
            }
        }

        //serialize output flows
        res.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[OutputFlow.Length];
        for (int i = 0; i < OutputFlow.Length; ++i)
        {
            // Flow knobs carry no value, so their type is saved as VarTypes.Void, and each
            // successor adds one entry.
            res.FlowOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(OutputFlow[i].InteractArea, VarTypes.Void);

            for (int j = 0; j < OutputFlow[i].Successors.Count; ++j)
            {
                //add connection index
                res.FlowOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                    OutputFlow[i].Successors[j].Node.SerializationIndex,
                    OutputFlow[i].Successors[j].ConnectionType,
                    OutputFlow[i].Successors[j].Index));
            }
        }

        //serialize output variables
        res.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
        for (int i = 0; i < VariableOutputs.Length; ++i)
        {
            OutputVariableKnob cur = VariableOutputs[i];
            res.VariableOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(cur.InteractArea, cur.Type);

            for (int j = 0; j < cur.Successors.Count; ++j)
            {
                //add connection index
                res.VariableOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                    cur.Successors[j].Node.SerializationIndex,
                    cur.Successors[j].ConnectionType,
                    cur.Successors[j].Index));
            }
        }

        return res;
    }

    /// <summary>
    /// This fills knobs that already exist, so the subclass must have built arrays at least as long
    /// as the saved ones. The nodes list must be ordered so that a saved NodeId is that node's
    /// position in it.
    /// </summary>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        //deserialize input flow
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            // Only the first saved entry is read, matching the single ancestor an input can hold.
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }

        //deserialize input variables
        for (int i = 0; i < data.VariableInputs.Length; ++i)
        {
            VariableInputs[i].InteractArea = data.VariableInputs[i].InteractArea;

            if (data.VariableInputs[i].NodeIndices.Count > 0)
            {
                VariableInputs[i].Ancestor.Node = nodes[data.VariableInputs[i].NodeIndices[0].NodeId];
                VariableInputs[i].Ancestor.ConnectionType = data.VariableInputs[i].NodeIndices[0].ConnectionType;
                VariableInputs[i].Ancestor.Index = data.VariableInputs[i].NodeIndices[0].Index;
                // An input variable's type is restored only when it was connected; an unconnected
                // one keeps the type it already had.
                VariableInputs[i].Type = data.VariableInputs[i].VarType;
            }
        }

        //deserialize output flows
        for (int i = 0; i < data.FlowOutputs.Length; ++i)
        {
            FlowOutput[i].InteractArea = data.FlowOutputs[i].InteractArea;
            if (data.FlowOutputs[i].NodeIndices.Count > 0)
            {
                for (int j = 0; j < data.FlowOutputs[i].NodeIndices.Count; ++j)
                {
                    // Successors are appended rather than replaced, so the knob should start
                    // empty. Each node restores only the side it saved, and links are two-way
                    // again once every node has loaded.
                    FlowOutput[i].Successors.Add(new ConnectionInfo(
                        data.FlowOutputs[i].NodeIndices[j].ConnectionType,
                        data.FlowOutputs[i].NodeIndices[j].Index,
                        nodes[data.FlowOutputs[i].NodeIndices[j].NodeId]));
                }
            }
        }

        //deserialize output variables
        for (int i = 0; i < data.VariableOutputs.Length; ++i)
        {
            // Output variable types are not read back here; only areas and successor lists are
            // restored.
            OutputVariableKnob cur = VariableOutputs[i];
            cur.InteractArea = data.VariableOutputs[i].InteractArea;

            for (int j = 0; j < data.VariableOutputs[i].NodeIndices.Count; ++j)
            {
                cur.Successors.Add(new ConnectionInfo(
                    data.VariableOutputs[i].NodeIndices[j].ConnectionType,
                    data.VariableOutputs[i].NodeIndices[j].Index,
                    nodes[data.VariableOutputs[i].NodeIndices[j].NodeId]));
            }
        }
    }

    /// <summary>
    /// Defaults for subclasses: inputs are read from their ancestors and results pushed on, so
    /// nothing is stored from SetInput and the getters give empty values unless overridden.
    /// </summary>
    public virtual void SetInput(int ind, bool inp, EnemyActor act)
    {
    }

    public virtual void SetInput(int ind, int inp, EnemyActor act)
    {
    }

    public virtual void SetInput(int ind, float inp, EnemyActor act)
    {
    }

    public virtual void SetInput(int ind, Vector2 inp, EnemyActor act)
    {
    }

    public virtual void SetInput(int ind, string inp, EnemyActor act)
    {
    }

    public virtual void SetInput(int ind, GameObject inp, EnemyActor act)
    {
    }

    /// <summary>
    /// The default getters return false, 0, 0f, Vector2.zero or null, so a node that does not
    /// override one yields that value for any index.
    /// </summary>
    public virtual bool GetBool(int index, EnemyActor actor)
    {
        return false;
    }

    public virtual int GetInt(int index, EnemyActor actor)
    {
        return 0;
    }

    public virtual float GetFloat(int index, EnemyActor actor)
    {
        return 0f;
    }

    public virtual Vector2 GetVector(int index, EnemyActor actor)
    {
        return Vector2.zero;
    }

    public virtual GameObject GetObject(int index, EnemyActor actor)
    {
        return null;
    }

    public virtual string GetString(int index, EnemyActor actor)
    {
        return null;
    }
}
