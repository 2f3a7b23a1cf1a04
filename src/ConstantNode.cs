/*
 * Holds one constant set in the editor and hands it to the variable inputs linked to it in a
 * behaviour-tree graph. ConstantType picks which value field counts. The getters return that field
 * or a fallback, and GetInstructions pushes it to every successor through SetInput before running
 * the base node's version. Knobs are linked in two steps: a Check...KnobClick call records
 * ClickType and ClickIndex, then AssignNode pairs this node with another node whose click state
 * was set the same way. SerializeNode and DeserializeClass mirror each other and store links as
 * SerializationIndex values that index the nodes list on load.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ConstantNode : NodeBase, IVariableOutput, IFlowInput
{
    public InputFlowKnob FlowInput;
    public OutputVariableKnob Output;
    /// <summary>
    /// Picks which value field is live. It starts as Void, for which GetInstructions pushes nothing
    /// and every getter returns its fallback.
    /// </summary>
    public VarTypes ConstantType;
    public bool BoolVal;
    public int IntVal;
    public float FloatVal;
    public Vector2 VecVal;
    /// <summary>
    /// Copied to and from the serialized EmptyString flag; no other code here reads it.
    /// </summary>
    public bool StrEmptyTogl;
    public string StrVal;

    public Texture2D FlowKnobTexture { get; set; }
    public Texture2D VarKnobTexture { get; set; }

    public OutputVariableKnob[] VariableOutputs
    {
        get
        {
            return new OutputVariableKnob[] { Output };
        }
    }

    public InputFlowKnob InputFlow
    {
        get { return FlowInput; }
    }

    public override Color NormalColor
    {
        get
        {
            return VariableAccesNode.VarNormalColor;
        }
    }

    public override Color ActiveColor
    {
        get
        {
            return VariableAccesNode.VarSelectedColor;
        }
    }

    public ConstantNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
    {
        NodeName = "Constatnt Node";
        // The window's top-left corner is also the origin for the knob hit areas, which are stored
        // relative to it.
        WindowSize = new Rect(pos, new Vector2(230, 120));
        VarKnobTexture = varTex;
        FlowKnobTexture = flowTex;
        FlowInput = new InputFlowKnob();
        Output = new OutputVariableKnob();
        ConstantType = VarTypes.Void;
    }

    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Knob InteractArea rects are local to the window, so the mouse position is shifted by the
        // window's corner; a click at (310, 150) on a window at (300, 100) tests (10, 50).
        Vector2 localPos = mousePos;
        localPos.x -= WindowSize.x;
        localPos.y -= WindowSize.y;
        if (FlowInput.InteractArea.Contains(localPos))
        {
            // Records which knob was hit, so a later AssignNode on this node or its partner knows
            // the side and index.
            ClickIndex = 0;
            ClickType = ClickedKnobType.InputFlow;
            return true;
        }
        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 localPos = mousePos;
        localPos.x -= WindowSize.x;
        localPos.y -= WindowSize.y;
        if (Output.InteractArea.Contains(localPos))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.OutputVariable;
            return true;
        }
        return false;
    }

    public override void AssignNode(NodeBase node)
    {
        // Both nodes must already hold click state from a knob check. The link is refused unless
        // the sides match up, flow input with flow output or variable output with variable input.
        if (ClickType == ClickedKnobType.InputFlow)
        {
            if (node.ClickType != ClickedKnobType.OutputFlow)
                return;

            //if already connected to another node disconnect first
            if (FlowInput.Ancestor.Node != null)
                RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);

            // A flow input keeps a single ancestor, so the new link replaces whatever was stored.
            FlowInput.Ancestor = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
            // The call back lets the partner record its side of the link. The variable-output
            // branch below makes no such call, so output-side records depend on the input side
            // calling in.
            node.AssignNode(this);
        }
        else if (ClickType == ClickedKnobType.OutputVariable)
        {
            if (node.ClickType != ClickedKnobType.InputVariable)
                return;
            // Only the successor entry is added here; the input node sets its own ancestor in its
            // AssignNode, which then calls this method.
            Output.Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));

        }
    }
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        // The base result is returned unchanged when neither branch below finds a link to remove.
        ConnectionInfo returnVal= base.RemoveConnection(info, auxInfo);
        if (info.ConnectionType == ClickedKnobType.InputFlow)
        {
            if (InputFlow.Ancestor.Node == null)
                return returnVal;

            // The ancestor drops its side first. It is identified by its own knob type and index,
            // with this node as the target and the original info passed as auxInfo. Only then is
            // the local link cleared and the old ancestor returned.
            InputFlow.Ancestor.Node.RemoveConnection(
                new ConnectionInfo(
                    InputFlow.Ancestor.ConnectionType,
                    InputFlow.Ancestor.Index,
                    this), info);
            returnVal = InputFlow.Ancestor;
            InputFlow.Ancestor.Node = null;
        }
        else if (info.ConnectionType == ClickedKnobType.OutputVariable)
        {
            // Entries match on both the target node and the target's input index taken from
            // auxInfo, so a node wired into two of its inputs keeps the other link. The j-- keeps
            // the scan aligned after RemoveAt, so repeated matching entries are all removed and
            // the last one removed is returned.
            for (int j = 0; j < Output.Successors.Count; j++)
            {
                if (Output.Successors[j].Node == info.Node)
                    if (Output.Successors[j].Index == auxInfo.Index)
                    {
                        returnVal = Output.Successors[j];
                        Output.Successors.RemoveAt(j);
                        j--;
                    }

            }
        }
        return returnVal;
    }

    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow)
            return TransformToGlobal(FlowInput.InteractArea);
        if (type == ClickedKnobType.OutputVariable)
            return TransformToGlobal(Output.InteractArea);
        return base.GetHandleRect(type,ind);
    }
    /// <summary>
    /// Reports the single output's type whatever the info asks about; DeserializeClass gives
    /// Output.Type and ConstantType the same stored value.
    /// </summary>
    public override VarTypes InputType(ConnectionInfo info)
    {
        return Output.Type;
    }

    public override void DisconnectAll()
    {
        // The flow branch of RemoveConnection reads the ancestor from FlowInput itself, so a null
        // node in the info is enough.
        if (FlowInput.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null),ConnectionInfo.zero);
        // Runs backwards because a successor's input removal, as ConversionNode's does, calls back
        // into this node's RemoveConnection and deletes entries from Output.Successors during the
        // loop.
        for (int i = Output.Successors.Count - 1; i >= 0; i--)
        {
            var successor = Output.Successors[i];
            successor.Node.RemoveConnection(successor,ConnectionInfo.zero);
        }
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized returnVal = base.SerializeNode();
        // The flow input carries no value, so it is stored as VarTypes.Void with at most one
        // ancestor entry.
        returnVal.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea,VarTypes.Void);

        if(FlowInput.Ancestor.Node!=null)
        {
            returnVal.FlowInput.NodeIndices.Add(
                new BehaviourTreeScriptableObject.Connection_Serialized(
                    FlowInput.Ancestor.Node.SerializationIndex,
                    FlowInput.Ancestor.ConnectionType,
                    FlowInput.Ancestor.Index));
        }
        returnVal.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        // The output is stored with ConstantType, and each successor becomes a triple of
        // SerializationIndex, knob type and index.
        returnVal.VariableOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(Output.InteractArea,ConstantType);
        for (int i = 0; i < Output.Successors.Count; i++)
        {
            returnVal.VariableOutputs[0].NodeIndices.Add(
                new BehaviourTreeScriptableObject.Connection_Serialized(
                    Output.Successors[i].Node.SerializationIndex,
                    Output.Successors[i].ConnectionType,
                    Output.Successors[i].Index));
        }
        returnVal.ClassType = (int)BehaviourTreeScriptableObject.NodeType.ConstantNode;
        // Every value field is saved whatever ConstantType is, so values of inactive types survive
        // a save and load.
        returnVal.Values = new EnemyActor.VarBase(ConstantType);
        returnVal.Values.Bool = BoolVal;
        returnVal.Values.Float = FloatVal;
        returnVal.Values.Int = IntVal;
        returnVal.Values.Str = StrVal;
        returnVal.Values.Vector = VecVal;
        returnVal.Values.EmptyString = StrEmptyTogl;
        return returnVal;
    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        // Expects a FlowInput entry and at least one VariableOutputs entry, as SerializeNode
        // writes. NodeId indexes nodes directly, so position in the list must equal each node's
        // SerializationIndex.
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }

        Output.InteractArea = data.VariableOutputs[0].InteractArea;
        Output.Type = data.VariableOutputs[0].VarType;
        // ConstantType is recovered from the output's stored type, not from Values.
        ConstantType = Output.Type;
        for (int i = 0; i < data.VariableOutputs[0].NodeIndices.Count; i++)
        {
            Output.Successors
                .Add(new ConnectionInfo(
                    data.VariableOutputs[0].NodeIndices[i].ConnectionType,
                    data.VariableOutputs[0].NodeIndices[i].Index,
                    nodes[data.VariableOutputs[0].NodeIndices[i].NodeId]));
        }

        BoolVal = data.Values.Bool;
        FloatVal = data.Values.Float;
        IntVal = data.Values.Int;
        StrVal = data.Values.Str;
        VecVal = data.Values.Vector;
        StrEmptyTogl = data.Values.EmptyString;
    }

    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        // Values reach successors only for the five listed types. Each successor is used as an
        // IVariableInput and gets the value at the input index its link records.
        if(Output.Successors.Count>0)
        switch(ConstantType)
            {
                case VarTypes.Bool:
                    for(int i=0;i<Output.Successors.Count;i++)
                    {
                        (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, BoolVal, actor);
                    }
                    break;
                case VarTypes.Float:
                    for (int i = 0; i < Output.Successors.Count; i++)
                    {
                        (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, FloatVal, actor);
                    }
                    break;
                case VarTypes.Int:
                    for (int i = 0; i < Output.Successors.Count; i++)
                    {
                        (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, IntVal, actor);
                    }
                    break;
                case VarTypes.String:
                    for (int i = 0; i < Output.Successors.Count; i++)
                    {
                        (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, StrVal, actor);
                    }
                    break;
                case VarTypes.Vector:
                    for (int i = 0; i < Output.Successors.Count; i++)
                    {
                        (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, VecVal, actor);
                    }
                    break;
            }
        return base.GetInstructions(actor);
    }

    public bool GetBool(int index, EnemyActor actor)
    {
        // Each getter logs this node in the tree's LastUsedNodes, even when the type does not
        // match and a fallback is returned.
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ConstantType == VarTypes.Bool)
            return BoolVal;
        return false;
    }

    public float GetFloat(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ConstantType == VarTypes.Float)
            return FloatVal;
        return 0f;
    }

    public int GetInt(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ConstantType == VarTypes.Int)
            return IntVal;
        // A type mismatch gives -1 here, unlike the zero fallbacks of GetFloat and GetVector.
        return -1;
    }

    public GameObject GetObject(int index, EnemyActor actor)
    {
        throw new NotImplementedException();
    }

    public string GetString(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ConstantType == VarTypes.String)
            return StrVal;
        else
            return string.Empty;
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ConstantType == VarTypes.Vector)
            return VecVal;
        return Vector2.zero;
    }
}
