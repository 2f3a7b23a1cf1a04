/*
 * Behaviour-tree editor node that reads one actor GameObject from its single variable input and
 * exposes the actor's current waypoint name and health fraction through two variable outputs. In
 * the editor, the Check*KnobClick methods hit-test knobs and record ClickType and ClickIndex.
 * AssignNode and RemoveConnection then read that state to link or unlink this node and its
 * neighbour on both ends. At run time GetInstructions calls Evaluate to refresh ActorWaypoint and
 * HealthFrac, then ForceValues to push them into every successor, while GetString and GetFloat
 * re-evaluate whenever a value is pulled. SerializeNode and DeserializeClass store links as
 * serialization indices and rebuild them from the loaded node list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A node that extracts waypoint and health information from an actor to force a blackboard update. Probably only going to use
/// for player actors, but parameterized regardless.
/// </summary>
public partial class ExtractActorInfoNode : NodeBase, IFlowInput, IVariableInput, IVariableOutput
{
    /// <summary>
    /// Texture for the knobs representing input/output variables of this node
    /// </summary>
    public Texture2D FlowKnobTexture { get; set; }

    /// <summary>
    /// Texture for the knobs representing input/output flow of this node
    /// </summary>
    public Texture2D VarKnobTexture { get; set; }

    /// <summary>
    /// Representation of the flow input
    /// </summary>
    public InputFlowKnob FlowInput;

    /// <summary>
    /// Representation of the variable input
    /// </summary>
    public InputVariableKnob VarActorInput;

    /// <summary>
    /// Representation of the waypoint output
    /// </summary>
    public OutputVariableKnob VarWaypointOutput;

    /// <summary>
    /// Representation of the health output
    /// </summary>
    public OutputVariableKnob VarHealthFracOutput;

    /// <summary>
    /// The last updated actor waypoint name
    /// </summary>
    public string ActorWaypoint;

    /// <summary>
    /// The last updated actor health frac
    /// </summary>
    public float HealthFrac;
    
    // Our flow input
    public InputFlowKnob InputFlow { get { return FlowInput; } }

    // Our variable inputs
    private InputVariableKnob[] variableInputs;
    /// <summary>
    /// Built on first use when the backing field is null. The constructor already fills it, so it
    /// normally holds the same knob object as VarActorInput. ClickIndex and serialized indices for
    /// inputs refer to positions in this array.
    /// </summary>
    public InputVariableKnob[] VariableInputs
    {
        get
        {
            if (variableInputs == null) { variableInputs = new InputVariableKnob[] { VarActorInput }; };
            return variableInputs;
        }
    }

    // Our variable outputs
    private OutputVariableKnob[] variableOutputs;
    /// <summary>
    /// Index 0 is the waypoint output and index 1 the health output. CheckOutputKnobClick,
    /// RemoveConnection and serialization all use this order, so reordering it changes the meaning
    /// of saved links.
    /// </summary>
    public OutputVariableKnob[] VariableOutputs
    {
        get
        {
            if (variableOutputs == null) { variableOutputs = new OutputVariableKnob[] { VarWaypointOutput, VarHealthFracOutput }; };
            return variableOutputs;
        }
    }

    /// <summary>
    /// The window is placed at pos with a fixed 230 by 100 size. Knob types are fixed here and
    /// again in FixVariableTypes: a GameObject input, a string output and a float output.
    /// </summary>
    public ExtractActorInfoNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
    {
        NodeName = "Extract Actor Info Node";
        WindowSize = new Rect(pos, new Vector2(230, 100));

        FlowKnobTexture = flowTex;
        VarKnobTexture = varTex;

        FlowInput = new InputFlowKnob();
        VarActorInput = new InputVariableKnob();
        VarWaypointOutput = new OutputVariableKnob();
        VarHealthFracOutput = new OutputVariableKnob();

        // Filling the arrays here means the lazy getters return these same knob instances rather
        // than building new ones.
        variableInputs = new InputVariableKnob[] {VarActorInput};
        variableOutputs = new OutputVariableKnob[] {VarWaypointOutput, VarHealthFracOutput };

        // ClickIndex -1 and ClickType None mean no knob is selected until a Check*KnobClick call
        // succeeds.
        ClickIndex = -1;
        ClickType = ClickedKnobType.None;

        VarActorInput.Type = VarTypes.GameObject;
        VarWaypointOutput.Type = VarTypes.String;
        VarHealthFracOutput.Type = VarTypes.Float;
    }

    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // The mouse position is shifted by the window's top-left corner so it can be compared with
        // knob areas stored in node-local coordinates. The flow knob is tested before the actor
        // knob, so it wins where the two areas overlap; a hit stores ClickType and ClickIndex for
        // the later AssignNode call.
        Vector2 converted = mousePos;
        converted.x -= WindowSize.x;
        converted.y -= WindowSize.y;

        if (FlowInput.InteractArea.Contains(converted)) { ClickType = ClickedKnobType.InputFlow; ClickIndex = 0; return true; }
        if (VarActorInput.InteractArea.Contains(converted)) { ClickType = ClickedKnobType.InputVariable; ClickIndex = 0; return true; }

        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 converted = mousePos;
        converted.x -= WindowSize.x;
        converted.y -= WindowSize.y;
        // ClickIndex becomes the output's position in VariableOutputs; for example, a hit on the
        // health knob stores 1.
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            if (VariableOutputs[i].InteractArea.Contains(converted)) { ClickType = ClickedKnobType.OutputVariable; ClickIndex = i; return true; }
        }
        return false;
    }

    public override void AssignNode(NodeBase node)
    {
        // Pairs this node's ClickType and ClickIndex from the last knob click with the other
        // node's own click state. Mismatched pairs, such as a flow input against a variable
        // output, return without changing anything.
        switch (ClickType)
        {
            case ClickedKnobType.InputFlow:
                if (node.ClickType != ClickedKnobType.OutputFlow) { return; }

                // An input holds one ancestor, so any existing link is removed from both ends
                // before the new one is stored and the other node is told to record this node as
                // its successor.
                if (FlowInput.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickType, ClickIndex), ConnectionInfo.zero); }
                FlowInput.Ancestor = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                node.AssignNode(this);
                break;
            case ClickedKnobType.InputVariable:
                if (node.ClickType != ClickedKnobType.OutputVariable) { return; }

                ConnectionInfo newCInfo = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                // The other node reports the type of its clicked output, and only GameObject
                // outputs may feed the actor input.
                VarTypes node_type = node.InputType(newCInfo);

                if (node_type != VarTypes.GameObject) { return; }
                if (VariableInputs[ClickIndex].Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickType, ClickIndex), ConnectionInfo.zero); }
                VariableInputs[ClickIndex].Ancestor = newCInfo;

                node.AssignNode(this);
                break;
            case ClickedKnobType.OutputVariable:
                // An output may feed many inputs, so the link is appended to Successors, and this
                // branch does not call back into the other node.
                if (node.ClickType != ClickedKnobType.InputVariable) { return; }
                VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
                break;
            default:
                break;
        }
    }

    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        // Returns the link that was removed, or ConnectionInfo.zero when there was none. For an
        // input, the ancestor is first asked to drop its side, with info passed as auxInfo so it
        // can match this node's input index; then the local ancestor node is cleared.
        ConnectionInfo rConnection = ConnectionInfo.zero;
        switch (info.ConnectionType)
        {
            case ClickedKnobType.InputFlow:
                if (FlowInput.Ancestor.Node == null) { return rConnection; }
                FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
                rConnection = FlowInput.Ancestor;
                FlowInput.Ancestor.Node = null;
                break;
            case ClickedKnobType.InputVariable:
                if (VariableInputs[info.Index].Ancestor.Node == null) { return rConnection; }
                VariableInputs[info.Index].Ancestor.Node.RemoveConnection(
                    new ConnectionInfo(VariableInputs[info.Index].Ancestor.ConnectionType, VariableInputs[info.Index].Ancestor.Index, this), info);
                rConnection = VariableInputs[info.Index].Ancestor;
                VariableInputs[info.Index].Ancestor.Node = null;
                break;
            case ClickedKnobType.OutputVariable:
                // Removes every successor whose node is info.Node and whose input index equals
                // auxInfo.Index. The i-- keeps the loop from skipping the entry that slides into
                // the removed slot, and if duplicates exist the last one removed is returned.
                for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++)
                {
                    if (VariableOutputs[info.Index].Successors[i].Node == info.Node)
                    {
                        if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index)
                        {
                            rConnection = VariableOutputs[info.Index].Successors[i];
                            VariableOutputs[info.Index].Successors.RemoveAt(i);
                            i--;
                            continue;
                        }
                    }
                }
                break;
            default:
                break;
        }

        return rConnection;
    }

    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        // Flow, actor input and output knobs are mapped with TransformToGlobal; other knob types
        // fall back to the base class.
        if (type == ClickedKnobType.InputFlow) { return TransformToGlobal(FlowInput.InteractArea); }
        else if (type == ClickedKnobType.InputVariable) { return TransformToGlobal(VariableInputs[ind].InteractArea); }
        else if (type == ClickedKnobType.OutputVariable) { return TransformToGlobal(VariableOutputs[ind].InteractArea); }
        return base.GetHandleRect(type, ind);
    }

    public override VarTypes InputType(ConnectionInfo info)
    {
        // Anything that is not a variable input is treated as a variable output, so info.Index
        // must be 0 or 1 in that case.
        if (info.ConnectionType == ClickedKnobType.InputVariable) { return VariableInputs[info.Index].Type; }
        return VariableOutputs[info.Index].Type;
    }

    public override void DisconnectAll()
    {
        // Inputs are unlinked through RemoveConnection, which also asks the ancestor nodes to drop
        // their side.
        if (FlowInput.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow), ConnectionInfo.zero); }

        if (VarActorInput.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable), ConnectionInfo.zero); }

        for (int j = 0; j < VariableOutputs.Length; j++)
        {
            if (VariableOutputs[j].Successors.Count > 0)
            {
                // The loop walks a copy, so the live Successors list can shrink during the calls
                // without entries being skipped.
                List<ConnectionInfo> successors = VariableOutputs[j].Successors.ToList();
                for (int k = 0; k < successors.Count; k++)
                {
                    ConnectionInfo next = successors[k];
                    // Each successor is asked to drop its variable input at next.Index, the knob
                    // this output feeds.
                    next.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, next.Index), ConnectionInfo.zero);
                }
            }
        }
    }


    // Serialization
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        // Links are written as the linked node's SerializationIndex plus connection type and knob
        // index, so every linked node needs a valid SerializationIndex before this runs. The flow
        // input is saved with type Void, and an input without an ancestor is saved with an empty
        // NodeIndices list.
        BehaviourTreeScriptableObject.Node_Serialized output = base.SerializeNode();
        output.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        if (FlowInput.Ancestor.Node != null)
        {
            output.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        }

        output.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableInputs.Length];
        for (int i = 0; i < VariableInputs.Length; i++)
        {
            output.VariableInputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(VariableInputs[i].InteractArea, VariableInputs[i].Type);
            if (VariableInputs[i].Ancestor.Node != null)
            {
                output.VariableInputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                    VariableInputs[i].Ancestor.Node.SerializationIndex, VariableInputs[i].Ancestor.ConnectionType, VariableInputs[i].Ancestor.Index));
            }
        }

        output.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            OutputVariableKnob k = VariableOutputs[i];
            output.VariableOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(k.InteractArea, k.Type);
            // Each output writes one entry per successor, in list order.
            for (int j = 0; j < k.Successors.Count; j++)
            {
                output.VariableOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                    k.Successors[j].Node.SerializationIndex, k.Successors[j].ConnectionType, k.Successors[j].Index));
            }
        }

        // ClassType records which node class this data belongs to.
        output.ClassType = (int)BehaviourTreeScriptableObject.NodeType.ExtractActorInfoNode;
        return output;
    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        // NodeId values index straight into nodes, so the list must be in the same order as the
        // serialization indices written by SerializeNode. Only the first entry of each input's
        // NodeIndices is read, matching the single ancestor an input can hold.
        base.DeserializeClass(data, nodes);

        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }

        // Var Inputs

        VarActorInput.InteractArea = data.VariableInputs[0].InteractArea;
        // The stored type is applied only when a link exists, and FixVariableTypes resets it to
        // GameObject in any case.
        if (data.VariableInputs[0].NodeIndices.Count > 0)
        {
            VarActorInput.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            VarActorInput.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
            VarActorInput.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;

            VarActorInput.Type = data.VariableInputs[0].VarType;
        }

        // Var outputs
        for (int i = 0; i < data.VariableOutputs.Length; i++)
        {
            // Successors are appended, not replaced, so this expects a freshly constructed node
            // with empty lists. The loop length comes from the saved data and indexes
            // VariableOutputs, which holds two knobs.
            OutputVariableKnob k = VariableOutputs[i];
            k.InteractArea = data.VariableOutputs[i].InteractArea;
            for (int j = 0; j < data.VariableOutputs[i].NodeIndices.Count; j++)
            {
                k.Successors.Add(new ConnectionInfo(
                    data.VariableOutputs[i].NodeIndices[j].ConnectionType, data.VariableOutputs[i].NodeIndices[j].Index, nodes[data.VariableOutputs[i].NodeIndices[j].NodeId]));
            }

        }
    }

    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        // Base instructions are returned unchanged. This node adds none and has no flow output to
        // follow, but it refreshes its values and pushes them to linked inputs as a side effect.
        // Evaluate must run before ForceValues so successors get the current actor's values.
        List<EnemyActor.AIInstruction> output = base.GetInstructions(actor);

        // Don't do anything that would be weird
        Evaluate(actor);
        ForceValues(actor);
        return output;
    }

    /// <summary>
    /// Update to the latest actor's information
    /// </summary>
    public void Evaluate(EnemyActor act)
    {
        // The waypoint is cleared first so an unlinked input yields an empty string. HealthFrac is
        // not reset, so in that case it keeps its last value.
        ActorWaypoint = string.Empty;
        if(VarActorInput.Ancestor.Node == null) { return; }

        // The ancestor is cast to IVariableOutput and asked for the GameObject at the knob index
        // it links from. The Actor component on that object supplies both values.
        GameObject actorObj = (VarActorInput.Ancestor.Node as IVariableOutput).GetObject(VarActorInput.Ancestor.Index, act);
        Actor a = actorObj.GetComponent<Actor>();

        // Update
        ActorWaypoint = a.CurrentWaypoint.Name;
        // Both values are cast to float before dividing; for example, 30 current and 120 max give
        // 0.25. A max of zero yields an infinite or NaN float rather than an exception.
        HealthFrac = (float)a.CurrentHealth / (float)a.MaxHealth;
    }

    /// <summary>
    /// Common logic for connecting to a node's output
    /// </summary>
    public void ForceValues(EnemyActor act)
    {

        // All of the successor outputs
        for (int i = 0; i < VarWaypointOutput.Successors.Count; i++)
        {
            // Each successor receives the value through the SetInput overload matching the value's
            // static type, at the input index stored in the link. This loop uses the string
            // overload, and the health loop below uses the float overload.
            IVariableInput inputNode = VarWaypointOutput.Successors[i].Node as IVariableInput;
            inputNode.SetInput(VarWaypointOutput.Successors[i].Index, ActorWaypoint, act);
        }

        for(int i = 0; i < VarHealthFracOutput.Successors.Count; i++)
        {
            IVariableInput inputNode = VarHealthFracOutput.Successors[i].Node as IVariableInput;
            inputNode.SetInput(VarHealthFracOutput.Successors[i].Index, HealthFrac, act);
        }
    }

    public override void FixVariableTypes()
    {
        base.FixVariableTypes();

        // Restores the fixed knob types, overriding anything loaded from saved data.
        VarActorInput.Type = VarTypes.GameObject;
        VarWaypointOutput.Type = VarTypes.String;
        VarHealthFracOutput.Type = VarTypes.Float;
    }

    /// <summary>
    /// The actor is read from the input link in Evaluate, so pushed values are not needed.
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
    /// Pulled outputs are evaluated on demand: 0 is the waypoint name, 1 the health share.
    /// </summary>
    public string GetString(int index, EnemyActor actor)
    {
        // Both pulled getters ignore index and re-run Evaluate on every call, so pulling both
        // outputs reads the actor twice.
        Evaluate(actor);
        return ActorWaypoint;
    }

    public float GetFloat(int index, EnemyActor actor)
    {
        Evaluate(actor);
        return HealthFrac;
    }

    public bool GetBool(int index, EnemyActor actor)
    {
        // This node has no bool, int, vector or object outputs, so these getters return default
        // values.
        return false;
    }

    public int GetInt(int index, EnemyActor actor)
    {
        return 0;
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        return Vector2.zero;
    }

    public GameObject GetObject(int index, EnemyActor actor)
    {
        return null;
    }
}
