/*
 * Editor node that merges two incoming flow branches into a single outgoing flow output, so either
 * branch continues into the same successors. Check*KnobClick records which knob was hit in
 * ClickType and ClickIndex, where index 0 and 1 distinguish Input1 and Input2. AssignNode and
 * RemoveConnection use that state to link or unlink both ends. At run time GetInstructions gathers
 * the base instructions followed by those of every successor. SerializeNode and DeserializeClass
 * keep Input1 in FlowInput, Input2 in SecondaryFlowInput and the output in the first FlowOutputs
 * entry.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An input flow node which takes two different branches as inputs, and an output flow node that takes one branch as
/// an output. Can be used to condense operations after conditionals that share the same computations, such as a single
/// assignment
/// </summary>
public class FlowUnifiyNode : NodeBase, IFlowInput, IFlowOutput
{
    /// <summary>
    /// Texture for the knobs representing input/output flow and variables of this node
    /// </summary>
    public Texture2D FlowKnobTexture { get; set; }

    /// <summary>
    /// Input flow branch, effectivelt the same as the that of the base flow node
    /// </summary>
    public InputFlowKnob Input1;

    /// <summary>
    /// Secondary input flow branch, allows for another line of operations to lead into the successor node
    /// </summary>
    public InputFlowKnob Input2;

    /// <summary>
    /// Output flow branch
    /// </summary>
    public OutputFlowKnob Output;

    /// <summary>
    /// Only Input1 is exposed through the IFlowInput property; Input2 is reached only through knob
    /// index 1.
    /// </summary>
    public InputFlowKnob InputFlow { get { return Input1; } }

    /// <summary>
    /// A new one-element array is built on every read, wrapping the same Output knob.
    /// </summary>
    public OutputFlowKnob[] OutputFlow { get { return new OutputFlowKnob[] { Output }; } }


    public FlowUnifiyNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D flowTex,  int id) : base(tree, id)
    {
        NodeName = "Unification Node";
        // The window has a fixed 230 by 60 size at the given position, and ClickIndex -1 means no
        // knob is selected yet.
        WindowSize = new Rect(pos.x, pos.y, 230, 60);

        Input1 = new InputFlowKnob();
        Input2 = new InputFlowKnob();
        Output = new OutputFlowKnob();

        FlowKnobTexture = flowTex;
        ClickIndex = -1;
    }

    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        Vector2 converted = mousePos;
        converted.x -= WindowSize.x;
        converted.y -= WindowSize.y;

        // The mouse position is made node-local by subtracting the window corner. Input1 is tested
        // first, so it wins where the two areas overlap.
        if (Input1.InteractArea.Contains(converted)) { ClickType = ClickedKnobType.InputFlow; ClickIndex = 0; return true; }
        if (Input2.InteractArea.Contains(converted)) { ClickType = ClickedKnobType.InputFlow; ClickIndex = 1; return true; }
        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 converted = mousePos;
        converted.x -= WindowSize.x;
        converted.y -= WindowSize.y;
        if (Output.InteractArea.Contains(converted)) { ClickType = ClickedKnobType.OutputFlow; ClickIndex = 0; return true; }
        return false;
    }

    public override void AssignNode(NodeBase node)
    {
        if (ClickType == ClickedKnobType.InputFlow)
        {
            if (node.ClickType != ClickedKnobType.OutputFlow) { return; }
            // ClickIndex 0 selects Input1 and any other value selects Input2. Each input keeps one
            // ancestor, so an existing link is removed from both ends before the new link is
            // stored and the other node is asked to add this node as a successor.
            if (ClickIndex == 0)
            {
                if (Input1.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), new ConnectionInfo()); }

                Input1.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
                node.AssignNode(this);
            }
            else
            {
                if (Input2.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), new ConnectionInfo()); }

                Input2.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
                node.AssignNode(this);
            }
        }
        else if (ClickType == ClickedKnobType.OutputFlow)
        {
            // The output can feed many inputs, so the link is appended without replacing earlier
            // ones.
            if (node.ClickType != ClickedKnobType.InputFlow) { return; }
            Output.Successors.Add(new ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));
        }
    }

    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        // Input index 0 clears Input1 and any other index clears Input2, after asking the ancestor
        // to drop its side with info as auxInfo so it can match this input's index. The removed
        // link is returned, or an empty ConnectionInfo if none existed.
        ConnectionInfo rConnection = new ConnectionInfo();
        if (info.ConnectionType == ClickedKnobType.InputFlow)
        {
            if(info.Index == 0)
            {
                if (Input1.Ancestor.Node == null) { return rConnection; }
                Input1.Ancestor.Node.RemoveConnection(
                    new ConnectionInfo(Input1.Ancestor.ConnectionType, Input1.Ancestor.Index, this), info);
                rConnection = Input1.Ancestor;
                Input1.Ancestor.Node = null;
            }
            else
            {
                if (Input2.Ancestor.Node == null) { return rConnection; }
                Input2.Ancestor.Node.RemoveConnection(
                    new ConnectionInfo(Input2.Ancestor.ConnectionType, Input2.Ancestor.Index, this), info);
                rConnection = Input2.Ancestor;
                Input2.Ancestor.Node = null;
            }
        }
        else if (info.ConnectionType == ClickedKnobType.OutputFlow)
        {
            // Every successor matching both info.Node and auxInfo.Index is removed. The i--
            // revisits the slot the next entry slid into, and with duplicates the last one removed
            // is returned.
            for (int i = 0; i < Output.Successors.Count; i++)
            {
                if (Output.Successors[i].Node == info.Node)
                {
                    if (Output.Successors[i].Index == auxInfo.Index)
                    {
                        rConnection = Output.Successors[i];
                        Output.Successors.RemoveAt(i);
                        i--;
                        continue;
                    }
                }
            }
        }
        return rConnection;
    }

    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow) 
        {
            // Adds the window position to the node-local knob area, the reverse of the shift
            // applied in the click checks.
            if(ind == 0) { return new Rect(Input1.InteractArea.position + WindowSize.position, Input1.InteractArea.size); }
            return new Rect(Input2.InteractArea.position + WindowSize.position, Input2.InteractArea.size);
        }
        else if (type == ClickedKnobType.OutputFlow) { return new Rect(Output.InteractArea.position + WindowSize.position, Output.InteractArea.size); }
        return base.GetHandleRect(type, ind);
    }

    public override void DisconnectAll()
    {
        if (Input1.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0), ConnectionInfo.zero); }

        if (Input2.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 1), ConnectionInfo.zero); }

        if (Output.Successors.Count > 0)
        {
            // Walking backwards keeps the remaining indices valid if Successors shrinks during the
            // calls. Each successor receives the stored link itself, which names its input knob
            // type and index.
            for (int k = Output.Successors.Count - 1; k >= 0; k--)
            {
                ConnectionInfo next = Output.Successors[k];
                next.Node.RemoveConnection(next, ConnectionInfo.zero);
            }
        }
    }

    // Serialization
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        // Links are stored as SerializationIndex, connection type and knob index, and an empty
        // NodeIndices list marks an unlinked input.
        BehaviourTreeScriptableObject.Node_Serialized output = base.SerializeNode();
        output.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(Input1.InteractArea, VarTypes.Void);
        if (Input1.Ancestor.Node != null)
        {
            output.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                Input1.Ancestor.Node.SerializationIndex, Input1.Ancestor.ConnectionType, Input1.Ancestor.Index));
        }

        output.SecondaryFlowInput = new BehaviourTreeScriptableObject.IO_Serialized(Input2.InteractArea, VarTypes.Void);
        if (Input2.Ancestor.Node != null)
        {
            output.SecondaryFlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                Input2.Ancestor.Node.SerializationIndex, Input2.Ancestor.ConnectionType, Input2.Ancestor.Index));
        }

        // The single output is saved as a one-element FlowOutputs array with one entry per
        // successor.
        output.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        output.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(Output.InteractArea, VarTypes.Void);
        for (int i = 0; i < Output.Successors.Count; i++)
        {
            output.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                Output.Successors[i].Node.SerializationIndex, Output.Successors[i].ConnectionType, Output.Successors[i].Index));
        }

        output.ClassType = (int)BehaviourTreeScriptableObject.NodeType.FlowUnifiyNode;
        return output;
    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        // NodeId values index straight into nodes, so the list order must match the serialization
        // indices. Only the first saved link of each input is read.
        base.DeserializeClass(data, nodes);

        Input1.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            Input1.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            Input1.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
            Input1.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
        }

        Input2.InteractArea = data.SecondaryFlowInput.InteractArea;
        if (data.SecondaryFlowInput.NodeIndices.Count > 0)
        {
            Input2.Ancestor.Node = nodes[data.SecondaryFlowInput.NodeIndices[0].NodeId];
            Input2.Ancestor.Index = data.SecondaryFlowInput.NodeIndices[0].Index;
            Input2.Ancestor.ConnectionType = data.SecondaryFlowInput.NodeIndices[0].ConnectionType;
        }

        Output.InteractArea = data.FlowOutputs[0].InteractArea;
        // Successors are appended to whatever the list already holds, so this expects a freshly
        // constructed node.
        for (int kk = 0; kk < data.FlowOutputs[0].NodeIndices.Count; kk++)
        {
            Output.Successors.Add(new ConnectionInfo(
                data.FlowOutputs[0].NodeIndices[kk].ConnectionType, data.FlowOutputs[0].NodeIndices[kk].Index, nodes[data.FlowOutputs[0].NodeIndices[kk].NodeId]));
        }
    }

    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        // Base instructions come first, then each successor's list in Successors order. Null or
        // empty results are skipped.
        List<EnemyActor.AIInstruction> output = base.GetInstructions(actor);

        for (int i = 0; i < Output.Successors.Count; i++)
        {
            List<EnemyActor.AIInstruction> computed = Output.Successors[i].Node.GetInstructions(actor);
            if (computed != null && computed.Count > 0) { output.AddRange(computed); }
        }
        return output;
    }
}
