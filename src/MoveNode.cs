/*
 * Defines a behaviour-tree editor node that, when evaluated, emits one Move instruction toward a
 * target and then continues into whatever is wired to its flow output. It has one flow input, one
 * flow output and one variable input for the target. Mouse hits on these knobs set ClickType and
 * ClickIndex, which AssignNode and RemoveConnection then read to link or unlink with another node,
 * each side updating the other so both ends of a link stay in step. SerializeNode and
 * DeserializeClass store links as the other nodes' SerializationIndex values, and GetInstructions
 * pulls the target value from the linked source when the tree runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class MoveNode : NodeBase, IFlowInput, IFlowOutput, IVariableInput
{
    /// <summary>
    /// The single flow input; its Ancestor.Node is null while nothing is connected.
    /// </summary>
    public InputFlowKnob FlowInput;
    /// <summary>
    /// May fan out to several successors, and every one is evaluated after this node's own move.
    /// </summary>
    public OutputFlowKnob FlowOutput;
    /// <summary>
    /// Type records which of Vector, GameObject or String the linked output supplies, and
    /// GetInstructions branches on it.
    /// </summary>
    public InputVariableKnob VarTargetInput;
    public Texture2D FlowKnobTexture { get; set; }
    public Texture2D VarKnobTexture { get; set; }
    public InputFlowKnob InputFlow
    {
        get
        {
            return FlowInput;
        }
    }
    /// <summary>
    /// A new one-element array is built on every read, so editing the returned array does not
    /// change the node's outputs.
    /// </summary>
    public OutputFlowKnob[] OutputFlow
    {
        get
        {
            return new OutputFlowKnob[]
            {
                FlowOutput
            };
        }
    }
    public InputVariableKnob[] VariableInputs
    {
        get
        {
            return new InputVariableKnob[]
            {
                VarTargetInput
            };
        }
    }
    /// <summary>
    /// The window is 200 by 60 at pos. ClickIndex -1 means no knob is selected, the same state
    /// CancelSelection restores.
    /// </summary>
    public MoveNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
    {
        NodeName = "Move Node";
        WindowSize = new Rect(pos.x, pos.y, 200f, 60f);
        FlowInput = new InputFlowKnob();
        FlowOutput = new OutputFlowKnob();
        VarTargetInput = new InputVariableKnob();
        FlowKnobTexture = flowTex;
        VarKnobTexture = varTex;
        ClickIndex = -1;
    }
    /// <summary>
    /// Static, so these colors are shared by every MoveNode and changing one affects them all.
    /// </summary>
    public static Color ActNormalColor = new Color(0.9215f, 0.4313f, 0.4313f);
    public static Color ActActiveColor = new Color(0.9215f, 0.1568f, 0.1568f);
    public override Color NormalColor
    {
        get
        {
            return ActNormalColor;
        }
    }
    public override Color ActiveColor
    {
        get
        {
            return ActActiveColor;
        }
    }
    /// <summary>
    /// Knob areas are stored relative to the node window, so the mouse position is first shifted
    /// into window space. For example, a window at (100, 50) and a click at (120, 70) test the
    /// point (20, 20). The flow input is tested before the variable input, so if the two areas
    /// overlap the flow knob wins.
    /// </summary>
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        Vector2 relPos = mousePos;
        relPos.x -= WindowSize.x;
        relPos.y -= WindowSize.y;
        if (FlowInput.InteractArea.Contains(relPos))
        {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
            return true;
        }
        else if (VarTargetInput.InteractArea.Contains(relPos))
        {
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 0;
            return true;
        }
        return false;
    }
    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 relPos = mousePos;
        relPos.x -= WindowSize.x;
        relPos.y -= WindowSize.y;
        if (FlowOutput.InteractArea.Contains(relPos))
        {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 0;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Expects the other node to be already marked by its own click check. An input side accepts
    /// only the matching output kind, drops any existing link first because an input holds one
    /// ancestor, stores the new ancestor, and then calls node.AssignNode(this) so the other side
    /// records the successor. The output branch only records and does not call back, which keeps
    /// that reciprocal call from looping.
    /// </summary>
    public override void AssignNode(NodeBase node)
    {
        if (ClickType == ClickedKnobType.InputFlow)
        {
            if (node.ClickType != ClickedKnobType.OutputFlow)
            {
                return;
            }
            if (InputFlow.Ancestor.Node != null)
            {
                RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
            }
            InputFlow.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
            node.AssignNode(this);
        }
        else if (ClickType == ClickedKnobType.InputVariable)
        {
            if (node.ClickType != NodeBase.ClickedKnobType.OutputVariable)
            {
                return;
            }
            ConnectionInfo info = new ConnectionInfo(NodeBase.ClickedKnobType.OutputVariable, node.ClickIndex, node);
            // Asks the source for the type of that output. Only GameObject, Vector and String can
            // serve as a move target; anything else leaves the link unmade.
            VarTypes newType = node.InputType(info);
            if (newType != VarTypes.GameObject && newType != VarTypes.Vector && newType != VarTypes.String)
            {
                return;
            }
            if (VarTargetInput.Ancestor.Node != null)
            {
                RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
            }
            VarTargetInput.Ancestor = info;
            VarTargetInput.Type = newType;
            node.AssignNode(this);
        }
        else if (ClickType == NodeBase.ClickedKnobType.OutputFlow && node.ClickType == NodeBase.ClickedKnobType.InputFlow)
        {
            // There is no duplicate check here, and RemoveConnection removes every matching entry.
            FlowOutput.Successors.Add(new ConnectionInfo(NodeBase.ClickedKnobType.InputFlow, node.ClickIndex, node));
        }
    }
    /// <summary>
    /// For an input, info only picks the knob: the ancestor is first asked to drop its side, and
    /// then Node is cleared. For the flow output, info.Node names the successor and auxInfo.Index
    /// gives that successor's input index. Returns the removed link, or a default ConnectionInfo
    /// when nothing was connected.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo removed = new NodeBase.ConnectionInfo();
        if (info.ConnectionType == ClickedKnobType.InputFlow)
        {
            if (InputFlow.Ancestor.Node == null)
            {
                return removed;
            }
            // The ancestor finds its successor entry by Node == this and by the index carried in
            // info, which is why info is passed as the aux argument.
            InputFlow.Ancestor.Node.RemoveConnection(new ConnectionInfo(InputFlow.Ancestor.ConnectionType, InputFlow.Ancestor.Index, this), info);
            removed = InputFlow.Ancestor;
            InputFlow.Ancestor.Node = null;
        }
        else if (info.ConnectionType == ClickedKnobType.InputVariable)
        {
            if (VarTargetInput.Ancestor.Node == null)
            {
                return removed;
            }
            VarTargetInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(VarTargetInput.Ancestor.ConnectionType, VarTargetInput.Ancestor.Index, this), info);
            removed = VarTargetInput.Ancestor;
            VarTargetInput.Ancestor.Node = null;
        }
        else if (info.ConnectionType == ClickedKnobType.OutputFlow)
        {
            for (int i = 0; i < FlowOutput.Successors.Count; i++)
            {
                if (FlowOutput.Successors[i].Node == info.Node)
                {
                    if (FlowOutput.Successors[i].Index == auxInfo.Index)
                    {
                        removed = FlowOutput.Successors[i];
                        FlowOutput.Successors.RemoveAt(i);
                        // Steps back after RemoveAt so the element shifted into slot i is still
                        // checked. All matching entries go, and the last one found is returned.
                        i--;
                    }
                }
            }
        }
        return removed;
    }
    /// <summary>
    /// Turns a knob's window-relative area into editor coordinates, as TransformToGlobal does. The
    /// flow output branch ignores ind because there is only one output.
    /// </summary>
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow && ind == 0)
        {
            return new Rect(FlowInput.InteractArea.position + WindowSize.position, FlowInput.InteractArea.size);
        }
        else if (type == ClickedKnobType.InputVariable && ind == 0)
        {
            return new Rect(VarTargetInput.InteractArea.position + WindowSize.position, VarTargetInput.InteractArea.size);
        }
        else if (type == ClickedKnobType.OutputFlow)
        {
            return new Rect(FlowOutput.InteractArea.position + WindowSize.position, FlowOutput.InteractArea.size);
        }
        return base.GetHandleRect(type, ind);
    }
    public override void DisconnectAll()
    {
        if (FlowInput.Ancestor.Node != null)
        {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);
        }
        if (VarTargetInput.Ancestor.Node != null)
        {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), ConnectionInfo.zero);
        }
        if (FlowOutput.Successors.Count > 0)
        {
            // Each successor's removal calls back into this node's RemoveConnection, which edits
            // FlowOutput.Successors, so the loop walks a copy.
            List<ConnectionInfo> successors = new List<ConnectionInfo>(FlowOutput.Successors);
            for (int i = 0; i < successors.Count; i++)
            {
                ConnectionInfo removing = successors[i];
                removing.Node.RemoveConnection(removing, ConnectionInfo.zero);
            }
        }
    }
    /// <summary>
    /// Each link is written as the other node's SerializationIndex plus its connection type and
    /// index. Flow knobs are stored with type Void.
    /// </summary>
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized node = base.SerializeNode();
        node.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        if (FlowInput.Ancestor.Node != null)
        {
            node.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        }
        node.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        node.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(VarTargetInput.InteractArea, VarTargetInput.Type);
        if (VarTargetInput.Ancestor.Node != null)
        {
            node.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VarTargetInput.Ancestor.Node.SerializationIndex, VarTargetInput.Ancestor.ConnectionType, VarTargetInput.Ancestor.Index));
        }
        node.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        node.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(FlowOutput.InteractArea, VarTypes.Void);
        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            node.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowOutput.Successors[i].Node.SerializationIndex, FlowOutput.Successors[i].ConnectionType, FlowOutput.Successors[i].Index));
        }
        node.ClassType = 6;
        return node;
    }
    /// <summary>
    /// Expects nodes to be indexed by SerializationIndex, with every referenced id already built,
    /// and data to hold at least one variable input and one flow output entry. Only the first
    /// stored ancestor of each input is restored. Successors are appended, so a node that already
    /// has links keeps them as well.
    /// </summary>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }
        VarTargetInput.InteractArea = data.VariableInputs[0].InteractArea;
        VarTargetInput.Type = data.VariableInputs[0].VarType;
        if (data.VariableInputs[0].NodeIndices.Count > 0)
        {
            VarTargetInput.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            VarTargetInput.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
            VarTargetInput.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
        }
        FlowOutput.InteractArea = data.FlowOutputs[0].InteractArea;
        for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
        {
            FlowOutput.Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[i].ConnectionType, data.FlowOutputs[0].NodeIndices[i].Index, nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
        }
    }
    /// <summary>
    /// The base call records this node in the tree's debug state and may pause the editor. The move
    /// target is read from the ancestor's output at this moment, not cached.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> instructions = base.GetInstructions(actor);
        if (VarTargetInput.Ancestor.Node != null)
        {
            if (VarTargetInput.Type == VarTypes.Vector)
            {
                Vector2 targ = (VarTargetInput.Ancestor.Node as IVariableOutput).GetVector(VarTargetInput.Ancestor.Index, actor);
                instructions.Add(new EnemyActor.AIInstruction
                {
                    Target = targ,
                    Type = EnemyActor.ActionTypes.Move,
                    WaypointName = string.Empty
                });
            }
            else if (VarTargetInput.Type == VarTypes.GameObject)
            {
                // A null object yields no move instruction; otherwise the target is the object's
                // transform position.
                GameObject targ = (VarTargetInput.Ancestor.Node as IVariableOutput).GetObject(VarTargetInput.Ancestor.Index, actor);
                if (targ != null)
                {
                    instructions.Add(new EnemyActor.AIInstruction
                    {
                        Target = targ.transform.position,
                        Type = EnemyActor.ActionTypes.Move,
                        WaypointName = string.Empty
                    });
                }
            }
            else if (VarTargetInput.Type == VarTypes.String)
            {
                string targ = (VarTargetInput.Ancestor.Node as IVariableOutput).GetString(VarTargetInput.Ancestor.Index, actor);
                // An empty name gives no instruction. Otherwise the move goes by waypoint name,
                // and Target is left at zero.
                if (targ != string.Empty)
                {
                    instructions.Add(new EnemyActor.AIInstruction()
                    {
                        WaypointName = targ,
                        Type = EnemyActor.ActionTypes.Move,
                        Target = Vector2.zero
                    });
                }
            }
        }
        // Successor instructions follow this node's own. Each branch is walked fully before the
        // next, in successor list order.
        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            List<EnemyActor.AIInstruction> sccInstructs = FlowOutput.Successors[i].Node.GetInstructions(actor);
            if (sccInstructs != null && sccInstructs.Count > 0)
            {
                instructions.AddRange(sccInstructs);
            }
        }
        return instructions;
    }
    /// <summary>
    /// Pushed input values are ignored here; the target is pulled from the linked ancestor in
    /// GetInstructions.
    /// </summary>
    public void SetInput(int ind, bool inp, EnemyActor act)
    {
        return;
    }
    public void SetInput(int ind, int inp, EnemyActor act)
    {
        return;
    }
    public void SetInput(int ind, float inp, EnemyActor act)
    {
        return;
    }
    public void SetInput(int ind, Vector2 inp, EnemyActor act)
    {
        return;
    }
    public void SetInput(int ind, string inp, EnemyActor act)
    {
        return;
    }
    public void SetInput(int ind, GameObject inp, EnemyActor act)
    {
        return;
    }
}
