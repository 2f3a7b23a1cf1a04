/*
 * Defines an editor graph node that emits a shoot instruction toward a target and then passes
 * control on. It has one flow input, one flow output that can fan out to many successors, and one
 * variable input that accepts only a vector or a game-object value. Clicks are hit-tested in
 * node-local space, and a link is made by a handshake in which each side's AssignNode records its
 * own end and then calls the other side. RemoveConnection and DisconnectAll undo links on both
 * ends. SerializeNode and DeserializeClass store links as serialization indices in the same fixed
 * slot layout. At run time GetInstructions appends this node's shot after the base list and then
 * recurses into each successor in order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements the flow-in, flow-out and variable-in contracts directly with named knob fields
/// rather than a shared knob array, so every slot index this node uses is 0.
/// </summary>
public class ShootNode : NodeBase, IFlowInput, IFlowOutput, IVariableInput
{
    /// <summary>
    /// Holds at most one ancestor link; attaching a new one removes the old one first.
    /// </summary>
    public InputFlowKnob FlowInput;    
    /// <summary>
    /// Its Successors list may hold any number of links, and they are executed in list order.
    /// </summary>
    public OutputFlowKnob FlowOutput;
    /// <summary>
    /// Accepts only Vector or GameObject sources; its Type is copied from the source when linked
    /// and later decides how GetInstructions builds the shot target.
    /// </summary>
    public InputVariableKnob VarTargetInput;

    public ShootNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex,Texture2D flowTex, int id) : base (tree, id)
    {
        NodeName = "Shoot Node";
        // Fixed 230 by 60 rectangle at the given canvas position; its origin is subtracted in the
        // click tests and added back in GetHandleRect.
        WindowSize = new Rect(pos.x, pos.y, 230, 60);
        FlowInput = new InputFlowKnob();
        FlowOutput = new OutputFlowKnob();
        VarTargetInput = new InputVariableKnob();
        FlowKnobTexture = flowTex;
        VarKnobTexture = varTex;
        // -1 marks that no knob of this node is selected; the click tests set it to 0 and
        // CancelSelection restores it.
        ClickIndex = -1;
    }

    public Texture2D FlowKnobTexture { get; set; }
    public Texture2D VarKnobTexture { get; set; }

    public InputFlowKnob InputFlow { get { return FlowInput; } }
    /// <summary>
    /// Both arrays are built fresh on every read, so replacing elements of a returned array does
    /// not change which knobs the node holds.
    /// </summary>
    public OutputFlowKnob[] OutputFlow { get { return new OutputFlowKnob[] { FlowOutput }; } }
    public InputVariableKnob[] VariableInputs { get { return new InputVariableKnob[] { VarTargetInput }; } }

    /// <summary>
    /// Reuses MoveNode's action colours, so shoot and move nodes are drawn alike.
    /// </summary>
    public override Color NormalColor { get { return MoveNode.ActNormalColor; } }
    public override Color ActiveColor { get { return MoveNode.ActActiveColor; } }

    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Converts canvas coordinates into the node's local space, where knob areas are stored; a
        // node at (100, 50) and a click at (110, 60) test the point (10, 10).
        Vector2 localMousePos = mousePos;
        localMousePos.x -= WindowSize.x;
        localMousePos.y -= WindowSize.y;

        // The flow input is tested before the variable input, so if their areas overlap the flow
        // knob wins.
        if (FlowInput.InteractArea.Contains(localMousePos))
        {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
            return true;
        }

        if (VarTargetInput.InteractArea.Contains(localMousePos))
        {
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 0;
            return true;
        }

        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 localMousePos = mousePos;
        localMousePos.x -= WindowSize.x;
        localMousePos.y -= WindowSize.y;

        if (FlowOutput.InteractArea.Contains(localMousePos))
        {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 0;
            return true;
        }

        return false;
    }

    public override void CancelSelection()
    {
        base.CancelSelection();
        ClickIndex = -1;
    }

    /// <summary>
    /// Called on the node clicked first, with the node clicked second; each branch checks that the
    /// other node's clicked knob is the matching opposite kind and silently does nothing on a
    /// mismatch.
    /// </summary>
    public override void AssignNode(NodeBase node)
    {
        switch (ClickType)
        {
            case ClickedKnobType.InputFlow:
                {
                    if (node.ClickType != ClickedKnobType.OutputFlow)
                        break;

                    // An input holds one link, so an existing one is removed on both ends before
                    // the new ancestor is stored.
                    if(FlowInput.Ancestor.Node != null)
                    {
                        RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), default(ConnectionInfo));
                    }

                    FlowInput.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
                    // Completes the handshake: the other node, whose ClickType is OutputFlow,
                    // records this node as a successor; as the OutputFlow case below shows, that
                    // branch does not call back, so the recursion stops there.
                    node.AssignNode(this);
                }
                break;
            case ClickedKnobType.InputVariable:
                {
                    if (node.ClickType != ClickedKnobType.OutputVariable)
                        break;

                    ConnectionInfo newInfo = new ConnectionInfo(ClickedKnobType.OutputVariable, node.ClickIndex, node);

                    // Asks the source for the type of the chosen output so that only vector and
                    // game-object values are accepted.
                    VarTypes inputType = node.InputType(newInfo);

                    if (inputType != VarTypes.Vector && inputType != VarTypes.GameObject)
                        break;

                    if (VarTargetInput.Ancestor.Node != null)
                    {
                        RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), default(ConnectionInfo));
                    }

                    VarTargetInput.Ancestor = newInfo;
                    // The stored type later picks between the vector and game-object paths in
                    // GetInstructions.
                    VarTargetInput.Type = inputType;
                    node.AssignNode(this);
                }
                break;
            case ClickedKnobType.OutputFlow:
                {
                    if(node.ClickType != ClickedKnobType.InputFlow)
                        break;

                    // There is no duplicate check here, so linking the same input twice adds a
                    // second successor entry.
                    FlowOutput.Successors.Add(new ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));
                }
                break;
        }
    }

    /// <summary>
    /// Removes the link at the knob named by info.ConnectionType and returns it, or a default
    /// ConnectionInfo if none existed; for inputs the ancestor is first asked to drop its matching
    /// successor, with info passed along so it can match this end's slot index.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo outputInfo = new ConnectionInfo();       //used as a temporary variable for saving the data before it's deleted

        if (info.ConnectionType == ClickedKnobType.InputFlow)
        {
            if (InputFlow.Ancestor.Node == null)
                return outputInfo;

            InputFlow.Ancestor.Node.RemoveConnection(new ConnectionInfo(InputFlow.Ancestor.ConnectionType, InputFlow.Ancestor.Index, this),info);

            outputInfo = InputFlow.Ancestor;
            // Only the node reference is cleared; a null Node is what the other methods treat as
            // not connected.
            InputFlow.Ancestor.Node = null;
        }
        else if (info.ConnectionType == ClickedKnobType.InputVariable)
        {
            if (VarTargetInput.Ancestor.Node == null)
                return outputInfo;

            VarTargetInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(VarTargetInput.Ancestor.ConnectionType, 
                VarTargetInput.Ancestor.Index, this), info);

            outputInfo = VarTargetInput.Ancestor;

            VarTargetInput.Ancestor.Node = null;
        }
        else if(info.ConnectionType == ClickedKnobType.OutputFlow)
        {
            // Removes every successor pointing at info.Node whose slot index equals auxInfo.Index;
            // i is stepped back after RemoveAt so the entry shifted into slot i is not skipped.
            for(int i = 0; i < FlowOutput.Successors.Count; i++)
            {
                if (FlowOutput.Successors[i].Node == info.Node)
                {
                    if (FlowOutput.Successors[i].Index != auxInfo.Index)
                        continue;

                    outputInfo = FlowOutput.Successors[i];

                    FlowOutput.Successors.RemoveAt(i);
                    i--;
                }
            }
        }

        return outputInfo;
    }

    /// <summary>
    /// Inverse of the click tests: a knob's local area is shifted by the window origin to give
    /// canvas coordinates; the flow output ignores ind because there is only one.
    /// </summary>
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow && ind == 0)
            return new Rect(FlowInput.InteractArea.position + WindowSize.position, FlowInput.InteractArea.size);

        if (type == ClickedKnobType.InputVariable && ind == 0)
            return new Rect(VarTargetInput.InteractArea.position + WindowSize.position, VarTargetInput.InteractArea.size);

        if (type == ClickedKnobType.OutputFlow)
            return new Rect(FlowOutput.InteractArea.position + WindowSize.position, FlowOutput.InteractArea.size);

        // Any other knob kind or index falls through to the base implementation.
        return base.GetHandleRect(type, ind);
    }

    public override void DisconnectAll()
    {
        // Inputs are detached through RemoveConnection, which also notifies the ancestor; the
        // input branches never read the null node passed in info.
        if (FlowInput.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);

        if(VarTargetInput.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), ConnectionInfo.zero);

        if(FlowOutput.Successors.Count > 0)
        {
            // Walks successors backwards because a successor that handles this like this class's
            // InputFlow branch calls back into RemoveConnection here and deletes the entry,
            // shifting later items down.
            for(int i = FlowOutput.Successors.Count - 1; i >= 0; i--)
            {
                ConnectionInfo info = FlowOutput.Successors[i];

                info.Node.RemoveConnection(info, ConnectionInfo.zero);
            }
        }
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        // Each knob goes into a fixed slot: the flow input, variable input 0 and flow output 0;
        // DeserializeClass reads the same slots, so the two layouts must match.
        BehaviourTreeScriptableObject.Node_Serialized output = base.SerializeNode();
        output.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea,VarTypes.Void);

        if(FlowInput.Ancestor.Node != null)
        {
            // Links are saved as the linked node's SerializationIndex plus knob type and index,
            // not as object references.
            output.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                FlowInput.Ancestor.Node.SerializationIndex,FlowInput.Ancestor.ConnectionType,FlowInput.Ancestor.Index));
        }

        output.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        output.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(VarTargetInput.InteractArea, VarTargetInput.Type);

        if (VarTargetInput.Ancestor.Node != null)
        {
            output.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                VarTargetInput.Ancestor.Node.SerializationIndex, VarTargetInput.Ancestor.ConnectionType, VarTargetInput.Ancestor.Index));
        }

        output.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        output.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(FlowOutput.InteractArea, VarTypes.Void);

        for(int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            output.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                FlowOutput.Successors[i].Node.SerializationIndex,FlowOutput.Successors[i].ConnectionType,FlowOutput.Successors[i].Index));
        }

        // Class tag stored with the record; saved data already written carries this value.
        output.ClassType = 7;

        return output;
    }

    /// <summary>
    /// Each saved NodeId is used directly as an index into nodes, so the list must be ordered by
    /// the SerializationIndex values written at save time.
    /// </summary>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);

        FlowInput.InteractArea = data.FlowInput.InteractArea;

        // Only the first stored link is read for each input, matching the single-ancestor rule.
        if(data.FlowInput.NodeIndices.Count > 0)
        {
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
        }

        VarTargetInput.InteractArea = data.VariableInputs[0].InteractArea;
        VarTargetInput.Type = data.VariableInputs[0].VarType;

        if(data.VariableInputs[0].NodeIndices.Count > 0)
        {
            VarTargetInput.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            VarTargetInput.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
            VarTargetInput.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
        }

        FlowOutput.InteractArea = data.FlowOutputs[0].InteractArea;

        for(int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
        {
            FlowOutput.Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[i].ConnectionType, 
                data.FlowOutputs[0].NodeIndices[i].Index, nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
        }
    }

    /// <summary>
    /// Builds the instruction list depth-first: base instructions, then this node's shot if a
    /// target is linked, then each successor's list in order.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> outputList = base.GetInstructions(actor);

        if (VarTargetInput.Ancestor.Node != null)
        {
            if (VarTargetInput.Type == VarTypes.Vector)
            {
                // A vector source is used directly as the shot target.
                Vector2 targetPos = (VarTargetInput.Ancestor.Node as IVariableOutput).GetVector(VarTargetInput.Ancestor.Index, actor);
                outputList.Add(new EnemyActor.AIInstruction() { Target = targetPos, Type = EnemyActor.ActionTypes.Shoot });
            }
            else if (VarTargetInput.Type == VarTypes.GameObject)
            {
                GameObject target= (VarTargetInput.Ancestor.Node as IVariableOutput).GetObject(VarTargetInput.Ancestor.Index, actor);

                // A null object yields no shot, but the successors below still run.
                if (target != null)
                {
                    // Objects carrying an Actor are aimed at its Chest point; any other object is
                    // aimed at its transform position.
                    Actor targetActor = target.GetComponent<Actor>();

                    if (targetActor != null)
                    {
                        outputList.Add(new EnemyActor.AIInstruction() { Target = targetActor.Chest, Type = EnemyActor.ActionTypes.Shoot });
                    }
                    else
                    {
                        outputList.Add(new EnemyActor.AIInstruction() { Target = target.transform.position, Type = EnemyActor.ActionTypes.Shoot});
                    }
                }
            }
        }

        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            List<EnemyActor.AIInstruction> nextInstructions = FlowOutput.Successors[i].Node.GetInstructions(actor);

            // Null or empty successor lists are skipped.
            if (nextInstructions != null && nextInstructions.Count > 0)
            {
                outputList.AddRange(nextInstructions);
            }
        }

        return outputList;
    }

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
}
