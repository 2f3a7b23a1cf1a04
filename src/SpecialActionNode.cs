using System.Collections.Generic;
using UnityEngine;

/// <summary>Node type that handles special actions</summary>
public class SpecialActionNode : NodeBase, IFlowInput, IFlowOutput, IVariableInput
{
    /// <summary>Flow input knob</summary>
    public InputFlowKnob FlowInput = new InputFlowKnob();
    /// <summary>Flow output knob</summary>
    public OutputFlowKnob FlowOutput = new OutputFlowKnob();
    /// <summary>Target input knob</summary>
    public InputVariableKnob TargetInput = new InputVariableKnob();
    /// <summary>Constructor for behaviour tree node</summary>
    /// <param name="tree">Tree this node belongs to</param>
    /// <param name="pos">Node position</param>
    /// <param name="varTex">Texture for data output knobs</param>
    /// <param name="flowTex">Texture for flow output knobs</param>
    /// <param name="id">Node instance ID</param>
    public SpecialActionNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) 
        : base(tree, id)
    {
        // Field initializers already create the knobs; the constructor replaces them with fresh
        // ones, so nothing relies on the initializer instances surviving construction.
        NodeName = "Special Action Node";
        WindowSize = new Rect(pos.x, pos.y, 230, 60);
        FlowKnobTexture = flowTex;
        VarKnobTexture = varTex;
        FlowInput = new InputFlowKnob();
        FlowOutput = new OutputFlowKnob();
        TargetInput = new InputVariableKnob();
        // -1 marks that no knob is selected; the click checks set it to 0, the only index any knob
        // of this node uses.
        ClickIndex = -1;
    }
    /// <summary>The texture used to display flow knob connections</summary>
    public Texture2D FlowKnobTexture { get; set; }
    /// <summary>The texture used to display variable knob connections</summary>
    public Texture2D VarKnobTexture { get; set; }
    /// <summary>Input flow knob property, returns the only flow knob</summary>
    public InputFlowKnob InputFlow { get { return FlowInput; } }
    /// <summary>Output flow knobs property, returns array containing the single output flow knob</summary>
    public OutputFlowKnob[] OutputFlow { get { return new OutputFlowKnob[] { FlowOutput }; } }
    /// <summary>Variable inputs property, returns the single target input</summary>
    public InputVariableKnob[] VariableInputs { get { return new InputVariableKnob[] { TargetInput }; } }
    /// <summary>Overriding node color getter, returning the action node normal color</summary>
    public override Color NormalColor { get { return MoveNode.ActNormalColor; } }
    /// <summary>Overriding node color getter, returning the action node active color</summary>
    public override Color ActiveColor { get { return MoveNode.ActActiveColor; } }
    /// <summary>Overrides the method to check for input knob clicks</summary>
    /// <param name="mousePos">Mouse position</param>
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Knob interact areas are stored relative to the node window, so the mouse position is
        // shifted by the window origin before testing, e.g. mouse (350, 120) on a window at (300,
        // 100) tests (50, 20).
        Vector2 pos = mousePos;
        pos.x -= WindowSize.x;
        pos.y -= WindowSize.y;
        // The flow input is tested before the target input, so where the two areas overlap the
        // flow knob wins the click.
        if(FlowInput.InteractArea.Contains(pos))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.InputFlow;
            return true;
        }
        if(TargetInput.InteractArea.Contains(pos))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.InputVariable;
            return true;
        }
        return false;
    }
    /// <summary>Overrides the method to check for output knob clicks</summary>
    /// <param name="mousePos">Mouse position</param>
    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 pos = mousePos;
        pos.x -= WindowSize.x;
        pos.y -= WindowSize.y;
        if(FlowOutput.InteractArea.Contains(pos))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.OutputFlow;
            return true;
        }
        return false;
    }
    /// <summary>Overrides the method to assign a newly created connection, depending on the selected knobs</summary>
    /// <param name="node">The other node</param>
    public override void AssignNode(NodeBase node)
    {
        // Only one side of a new link stores the other's index; input knobs accept a single
        // ancestor, while the flow output keeps a list of successors.
        if(ClickType == ClickedKnobType.InputFlow)
        {
            if (node.ClickType != ClickedKnobType.OutputFlow)
                return;
            // An input holds at most one ancestor, so an existing link is torn down on both ends
            // before the new one is stored.
            if(InputFlow.Ancestor.Node != null)
                RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
            InputFlow.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
            // Calls back so the other node records this node as a successor; it must run after
            // this side is set, since the other node reads this node's ClickIndex and ClickType.
            node.AssignNode(this);
        }
        else if(ClickType == ClickedKnobType.InputVariable)
        {
            if (node.ClickType != ClickedKnobType.OutputVariable)
                return;
            // The target accepts only object, vector or string outputs; any other variable type
            // leaves the knob unchanged and creates no link.
            ConnectionInfo otherInf = new ConnectionInfo(ClickedKnobType.OutputVariable, node.ClickIndex, node);
            VarTypes t = node.InputType(otherInf);
            if (t != VarTypes.GameObject && t != VarTypes.Vector && t != VarTypes.String)
                return;
            if (TargetInput.Ancestor.Node != null)
                RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
            TargetInput.Ancestor = otherInf;
            // The stored type decides, in GetInstructions, which getter on the ancestor is called
            // and how the target is read.
            TargetInput.Type = t;
            node.AssignNode(this);
        }
        else if(ClickType == ClickedKnobType.OutputFlow)
        {
            if (node.ClickType != ClickedKnobType.InputFlow)
                return;
            // Successors may pile up here; the same node and index can be added more than once,
            // and RemoveConnection drops every matching entry.
            FlowOutput.Successors.Add(new ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));
        }
    }
    /// <summary>Overrides the node removal method, remove connection infos from knobs</summary>
    /// <param name="info">Connection information</param>
    /// <param name="auxInfo">Auxiliar information</param>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        // The base result is the default answer and is only replaced when a matching link is found
        // and removed.
        ConnectionInfo a = base.RemoveConnection(info, auxInfo);
        if(info.ConnectionType == ClickedKnobType.InputFlow)
        {
            if (InputFlow.Ancestor.Node == null)
                return a;
            // The ancestor is told to drop its successor entry pointing at this node before the
            // local link is cleared, so both ends stay consistent.
            InputFlow.Ancestor.Node.RemoveConnection(new ConnectionInfo(InputFlow.Ancestor.ConnectionType, InputFlow.Ancestor.Index, this), info);
            // The removed link is returned before its node reference is cleared, so the caller
            // still sees which node it was.
            a = InputFlow.Ancestor;
            InputFlow.Ancestor.Node = null;
        }
        else if(info.ConnectionType == ClickedKnobType.InputVariable)
        {
            if (TargetInput.Ancestor.Node == null)
                return a;
            TargetInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(TargetInput.Ancestor.ConnectionType, TargetInput.Ancestor.Index, this), info);
            a = TargetInput.Ancestor;
            TargetInput.Ancestor.Node = null;
        }
        else if(info.ConnectionType == ClickedKnobType.OutputFlow)
        {
            // Matches on both node and the other node's input index; i is stepped back after
            // RemoveAt so the entry that slides into slot i is not skipped.
            for (int i = 0; i < FlowOutput.Successors.Count; i++)
            {
                if(FlowOutput.Successors[i].Node == info.Node)
                    if(FlowOutput.Successors[i].Index == auxInfo.Index)
                    {
                        a = FlowOutput.Successors[i];
                        FlowOutput.Successors.RemoveAt(i);
                        i--;
                    }
            }
        }
        return a;
    }
    /// <summary>Overriding handle rectangle method to return a square around the specified knob</summary>
    /// <param name="type">Knob type</param>
    /// <param name="ind">Knob index</param>
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow && ind == 0)
            return TransformToGlobal(FlowInput.InteractArea);
        if (type == ClickedKnobType.InputVariable && ind == 0)
            return TransformToGlobal(TargetInput.InteractArea);
        // The single flow output ignores the index, so any index asks for the same rectangle.
        if (type == ClickedKnobType.OutputFlow)
            return TransformToGlobal(FlowOutput.InteractArea);
        return base.GetHandleRect(type, ind);
    }
    /// <summary>Overriding the method to remove all connections from the node</summary>
    public override void DisconnectAll()
    {
        // Clearing the inputs goes through RemoveConnection, which also tells each ancestor to
        // drop this node from its successors.
        if (FlowInput.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);
        if (TargetInput.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), ConnectionInfo.zero);
        if(FlowOutput.Successors.Count > 0)
        {
            // The successors are asked to drop their link to this node; the loop walks a copy,
            // since each callee removes its entry from this list.
            List<ConnectionInfo> successors = new List<ConnectionInfo>(FlowOutput.Successors);
            for (int i = 0; i < successors.Count; i++)
            {
                ConnectionInfo inf = successors[i];
                inf.Node.RemoveConnection(inf, ConnectionInfo.zero);
            }
        }
    }
    /// <summary>Overriding node serialization method to save custom node data</summary>
    /// <returns>Serialized node object, with the serializable node information</returns>
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized a = base.SerializeNode();
        // Flow knobs carry no value, so they are saved with the Void type.
        a.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        if(FlowInput.Ancestor.Node != null)
        {
            // Connections are saved as indices into the serialized node list, not as references,
            // which is why SerializationIndex must already be set on every linked node.
            a.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        }
        // This node always writes exactly one variable input and one flow output; DeserializeClass
        // reads slot 0 of each without checking, so the two must stay in step.
        a.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        a.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(TargetInput.InteractArea, TargetInput.Type);
        if (TargetInput.Ancestor.Node != null)
        {
            a.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(TargetInput.Ancestor.Node.SerializationIndex, TargetInput.Ancestor.ConnectionType, TargetInput.Ancestor.Index));
        }

        a.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        a.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(FlowOutput.InteractArea, VarTypes.Void);
        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            a.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowOutput.Successors[i].Node.SerializationIndex, FlowOutput.Successors[i].ConnectionType, FlowOutput.Successors[i].Index));
        }
        // The class tag picks the node type on load; changing it breaks trees already saved with
        // this node.
        a.ClassType = (int)BehaviourTreeScriptableObject.NodeType.SpecialActionNode;
        return a;
    }
    /// <summary>Overriding the method deserialize node data</summary>
    /// <param name="data">The serialized node object loaded from disk</param>
    /// <param name="nodes">List of all newly deserialized nodes, including this one</param>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if(data.FlowInput.NodeIndices.Count > 0)
        {
            // NodeId indexes the freshly deserialized list, so every node must be created before
            // any DeserializeClass call resolves links.
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = (ClickedKnobType)data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }
        TargetInput.InteractArea = data.VariableInputs[0].InteractArea;
        // The saved type is restored as is, so an old target link keeps its vector, object or
        // string reading.
        TargetInput.Type = data.VariableInputs[0].VarType;
        if (data.VariableInputs[0].NodeIndices.Count > 0)
        {
            TargetInput.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            TargetInput.Ancestor.ConnectionType = (ClickedKnobType)data.VariableInputs[0].NodeIndices[0].ConnectionType;
            TargetInput.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
        }

        FlowOutput.InteractArea = data.FlowOutputs[0].InteractArea;
        for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
        {
            FlowOutput.Successors.Add(new ConnectionInfo((ClickedKnobType)data.FlowOutputs[0].NodeIndices[i].ConnectionType, data.FlowOutputs[0].NodeIndices[i].Index, nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
        }
    }
    /// <summary>Overriding node instructions getter method</summary>
    /// <param name="actor">The actor that is executing the behaviour</param>
    /// <returns>Returns the commands that shall be executed by the actor</returns>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        // The special instruction goes after whatever the base returns and before every
        // instruction from the nodes further down the flow.
        List<EnemyActor.AIInstruction> res = base.GetInstructions(actor);
        // With no target linked, no special instruction is issued and flow simply continues to the
        // successors.
        if(TargetInput.Ancestor.Node != null)
        {
            if(TargetInput.Type == VarTypes.Vector)
            {
                // The ancestor is cast to IVariableOutput without a check; AssignNode only links
                // nodes that report an output variable type.
                Vector2 pos = (TargetInput.Ancestor.Node as IVariableOutput).GetVector(TargetInput.Ancestor.Index, actor);
                res.Add(new EnemyActor.AIInstruction()
                {
                    Target = pos,
                    Type = EnemyActor.ActionTypes.Special
                });
            }
            else if(TargetInput.Type == VarTypes.GameObject)
            {
                GameObject a = (TargetInput.Ancestor.Node as IVariableOutput).GetObject(TargetInput.Ancestor.Index, actor);
                // A missing object produces no instruction rather than one aimed at a default
                // position.
                if(a != null)
                {
                    Actor act = a.GetComponent<Actor>();
                    Vector3 pos = a.transform.position;
                    if (act != null)
                        pos = (Vector2)a.transform.position + act.TargetOffset;
                    res.Add(new EnemyActor.AIInstruction()
                    {
                        Target = pos,
                        Type = EnemyActor.ActionTypes.Special
                    });
                }
            }
            else if(TargetInput.Type == VarTypes.String)
            {
                string wpName = (TargetInput.Ancestor.Node as IVariableOutput).GetString(TargetInput.Ancestor.Index, actor);
                // An empty name issues nothing; a null name does not match string.Empty and would
                // still be added.
                if (wpName != string.Empty)
                {
                    res.Add(new EnemyActor.AIInstruction()
                    {
                        WaypointName = wpName,
                        Type = EnemyActor.ActionTypes.Special
                    });
                }
            }
        }
        // Successors run in the order they were linked, each appending its own instructions after
        // this node's.
        for(int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            List<EnemyActor.AIInstruction> v = FlowOutput.Successors[i].Node.GetInstructions(actor);
            if(v != null && v.Count > 0)
                res.AddRange(v);
        }
        return res;
    }
    /// <summary>Set vector data method (empty, as this node can't handle variables)</summary>
    /// <param name="ind">Target input index</param>
    /// <param name="inp">New input</param>
    /// <param name="act">Actor executing the behaviour</param>
    public void SetInput(int ind, Vector2 inp, EnemyActor act)
    {
        
    }
    /// <summary>Set string data method (empty, as this node can't handle variables)</summary>
    /// <param name="ind">Target input index</param>
    /// <param name="inp">New input</param>
    /// <param name="act">Actor executing the behaviour</param>
    public void SetInput(int ind, string inp, EnemyActor act)
    {
        
    }
    /// <summary>Set object data method (empty, as this node can't handle variables)</summary>
    /// <param name="ind">Target input index</param>
    /// <param name="inp">New input</param>
    /// <param name="act">Actor executing the behaviour</param>
    public void SetInput(int ind, GameObject inp, EnemyActor act)
    {
        
    }
    /// <summary>Set float data method (empty, as this node can't handle variables)</summary>
    /// <param name="ind">Target input index</param>
    /// <param name="inp">New input</param>
    /// <param name="act">Actor executing the behaviour</param>
    public void SetInput(int ind, float inp, EnemyActor act)
    {
        
    }
    /// <summary>Set integer data method (empty, as this node can't handle variables)</summary>
    /// <param name="ind">Target input index</param>
    /// <param name="inp">New input</param>
    /// <param name="act">Actor executing the behaviour</param>
    public void SetInput(int ind, int inp, EnemyActor act)
    {
        
    }
    /// <summary>Set boolean data method (empty, as this node can't handle variables)</summary>
    /// <param name="ind">Target input index</param>
    /// <param name="inp">New input</param>
    /// <param name="act">Actor executing the behaviour</param>
    public void SetInput(int ind, bool inp, EnemyActor act)
    {
        
    }
}
