/*
 * Editor node of a behaviour tree graph that reads one tree variable, chosen by the Selected
 * index, from an enemy's memory and pushes it to connected input nodes. It has one flow input and
 * three variable outputs: the main output carries the whole value, and two partial outputs carry x
 * and y as floats when the variable is a vector. Links form as a handshake: the input side records
 * its ancestor and calls back into AssignNode. Removal likewise runs on both ends through
 * RemoveConnection. Saved data keeps links as node indices in the same three-output layout, and
 * GetInstructions triggers ForceEvaluation before the base instructions.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A simple node that emits the selected Behaviour tree variable as its output.
/// </summary>
public class VariableAccesNode : NodeBase, IVariableOutput, IFlowInput
{
    public override Color NormalColor { get { return VarNormalColor; } }
    public override Color ActiveColor { get { return VarSelectedColor; } }
    public OutputVariableKnob[] VariableOutputs
    {
        get
        {
            // Indices 0, 1 and 2 of this array are the ClickIndex values and ConnectionInfo
            // indices used by the click, connect, remove and serialize methods.
            return new OutputVariableKnob[] { Output, PartialOutput1, PartialOutput2 };
        }
    }
    public Texture2D VarKnobTexture
    {
        get;
        set;
    }

    public Texture2D FlowKnobTexture
    {
        get;
        set;
    }
    public InputFlowKnob InputFlow
    {
        get
        {
            return FlowInput;
        }
    }
    public OutputVariableKnob Output;
    public OutputVariableKnob PartialOutput1;
    public OutputVariableKnob PartialOutput2;
    public InputFlowKnob FlowInput;
    public int Selected;
    public static Color VarNormalColor = new Color(182f / 255f, 247f / 255f, 138f / 255f);
    public static Color VarSelectedColor = new Color(0.5f, 1, 0.196f);

    public VariableAccesNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
    {
        NodeName = "Variable Node";
        WindowSize = new Rect(pos.x, pos.y, 230, 90);
        VarKnobTexture = varTex;
        FlowKnobTexture = flowTex;
        FlowInput = new InputFlowKnob();
        Output = new OutputVariableKnob();
        PartialOutput1 = new OutputVariableKnob();
        PartialOutput2 = new OutputVariableKnob();

        // Knob types follow the tree's first variable; a vector makes the window taller for the
        // two float partial outputs, while other types set them to Void, and with no variables the
        // types stay as the knobs were created.
        if (tree.Variables.Count > 0)
        {
            Output.Type = tree.Variables[0].VariableType;
            if (Output.Type == VarTypes.Vector)
            {
                WindowSize.height = 130;
                PartialOutput1.Type = VarTypes.Float;
                PartialOutput2.Type = VarTypes.Float;
            }
            else
            {
                PartialOutput1.Type = VarTypes.Void;
                PartialOutput2.Type = VarTypes.Void;
            }
        }
        // ClickIndex starts at -1, which matches none of the knob indices 0 to 2.
        ClickIndex = -1;

    }
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Knob areas are stored relative to the window, so the mouse position is shifted by the
        // window's origin before hit-testing; the flow input is this node's only input knob and is
        // reported as index 0.
        Vector2 calcMousePos = mousePos;
        calcMousePos.x -= WindowSize.x;
        calcMousePos.y -= WindowSize.y;

        if (FlowInput.InteractArea.Contains(calcMousePos))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.InputFlow;
            return true;
        }

        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 calcMousePos = mousePos;
        calcMousePos.x -= WindowSize.x;
        calcMousePos.y -= WindowSize.y;


        if (Output.InteractArea.Contains(calcMousePos))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.OutputVariable;
            return true;
        }

        // The partial outputs are clickable only while the main output is a vector, matching the
        // taller window.
        if (Output.Type == VarTypes.Vector)
        {
            if (PartialOutput1.InteractArea.Contains(calcMousePos))
            {
                ClickIndex = 1;
                ClickType = ClickedKnobType.OutputVariable;
                return true;
            }

            if (PartialOutput2.InteractArea.Contains(calcMousePos))
            {
                ClickIndex = 2;
                ClickType = ClickedKnobType.OutputVariable;
                return true;
            }
        }
        return false;
    }

    public override void AssignNode(NodeBase node)
    {
        // The output branch only records the link, because the input side, such as
        // VariableAssignNode.AssignNode, checks types, sets its own ancestor and then calls this
        // method; a partner that did not click an input variable is ignored.
        if (this.ClickType == ClickedKnobType.OutputVariable)
        {
            if (node.ClickType != ClickedKnobType.InputVariable)
                return;
            if (this.ClickIndex == 0)
            {
                Output.Successors.Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));
            }
            else if (this.ClickIndex == 1)
            {
                PartialOutput1.Successors.Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));
            }
            else if (this.ClickIndex == 2)
            {
                PartialOutput2.Successors.Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));
            }
        }
        else if (this.ClickType == ClickedKnobType.InputFlow)
        {
            if (node.ClickType != ClickedKnobType.OutputFlow)
                return;

            // A flow input holds a single ancestor, so an existing link is removed first, then the
            // new ancestor is stored and the partner is called so it records this node on its
            // side.
            if (FlowInput.Ancestor.Node != null)
            {
                RemoveConnection(new ConnectionInfo(this.ClickType, this.ClickIndex, this), ConnectionInfo.zero);
            }
            FlowInput.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
            node.AssignNode(this);
        }
    }

    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        // The base result is returned unless one of the branches below finds the link itself.
        ConnectionInfo returnInfo = base.RemoveConnection(info, auxInfo);
        if (info.ConnectionType == ClickedKnobType.OutputVariable)
        {
            // Here info.Index is this node's output knob and info.Node the partner, while
            // auxInfo.Index is the partner's input knob, so only the link to that exact input is
            // dropped; i-- keeps the scan correct after RemoveAt shifts the list.
            for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++)
            {
                if (VariableOutputs[info.Index].Successors[i].Node == info.Node)
                {
                    if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index)
                    {
                        returnInfo = VariableOutputs[info.Index].Successors[i];
                        VariableOutputs[info.Index].Successors.RemoveAt(i);
                        i--;
                    }
                }
            }

        }
        if (info.ConnectionType == ClickedKnobType.InputFlow)
        {
            // The ancestor is told to drop its side first, with this node in the info, and then
            // the local link is cleared and returned.
            if (InputFlow.Ancestor.Node == null)
                return returnInfo;
            InputFlow.Ancestor.Node.RemoveConnection(new ConnectionInfo(InputFlow.Ancestor.ConnectionType, InputFlow.Ancestor.Index, this), info);
            returnInfo = InputFlow.Ancestor;
            InputFlow.Ancestor.Node = null;
        }
        return returnInfo;
    }

    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.OutputVariable)
        {
            // ind indexes VariableOutputs, so 1 and 2 give the partial outputs' handles.
            return TransformToGlobal(VariableOutputs[ind].InteractArea);
        }
        if (type == ClickedKnobType.InputFlow)
        {
            return TransformToGlobal(FlowInput.InteractArea);
        }
        return base.GetHandleRect(type, ind);
    }

    public override VarTypes InputType(ConnectionInfo info)
    {
        // Reports the type of the knob the partner is linked to, so a partial output of a vector
        // variable reads as Float and can feed a float input.
        return VariableOutputs[info.Index].Type;
    }

    public override void DisconnectAll()
    {

        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            if (VariableOutputs[i].Successors.Count > 0)
            {
                // Successors are walked backwards because a partner such as VariableAssignNode
                // calls back into this node's RemoveConnection, which removes the entry from the
                // list being iterated.
                for (int j = VariableOutputs[i].Successors.Count - 1; j >= 0; j--)
                {
                    ConnectionInfo info = VariableOutputs[i].Successors[j];
                    info.Node.RemoveConnection(info, ConnectionInfo.zero);
                }
            }
        }

        if (FlowInput.Ancestor.Node != null)
        {
            // The node in this info is null because the InputFlow branch of RemoveConnection reads
            // only the stored ancestor.
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);
        }
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized node_serialized = base.SerializeNode();

        // Links are saved as the partner's SerializationIndex plus connection type and knob index,
        // which DeserializeClass resolves back through the node list.
        node_serialized.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(this.FlowInput.InteractArea, VarTypes.Void);
        if (FlowInput.Ancestor.Node != null)
        {
            node_serialized.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        }

        // All three outputs are written here, even when the partial ones are Void.
        node_serialized.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[3];
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            node_serialized.VariableOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(this.VariableOutputs[i].InteractArea, this.VariableOutputs[i].Type);
            for (int j = 0; j < VariableOutputs[i].Successors.Count; j++)
            {
                node_serialized.VariableOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VariableOutputs[i].Successors[j].Node.SerializationIndex, VariableOutputs[i].Successors[j].ConnectionType, VariableOutputs[i].Successors[j].Index));
            }
        }

        node_serialized.ClassType = 2;
        node_serialized.SelectedPopup = Selected;
        return node_serialized;

    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            // Only the first saved entry is read, since a flow input has one ancestor; NodeId
            // indexes the nodes list passed in.
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }

        // The main output is read from index 0 without checks, as SerializeNode writes all three
        // entries.
        Output.InteractArea = data.VariableOutputs[0].InteractArea;
        Output.Type = data.VariableOutputs[0].VarType;
        for (int i = 0; i < data.VariableOutputs[0].NodeIndices.Count; i++)
        {
            Output.Successors.Add(new ConnectionInfo(data.VariableOutputs[0].NodeIndices[i].ConnectionType, data.VariableOutputs[0].NodeIndices[i].Index, nodes[data.VariableOutputs[0].NodeIndices[i].NodeId]));
        }
        // Saved data with a single output entry restores only the main output, and the partial
        // outputs keep their constructor state.
        if (data.VariableOutputs.Length > 1)
        {
            if (data.VariableOutputs[1] != null)
            {
                PartialOutput1.InteractArea = data.VariableOutputs[1].InteractArea;
                PartialOutput1.Type = data.VariableOutputs[1].VarType;
                for (int i = 0; i < data.VariableOutputs[1].NodeIndices.Count; i++)
                {
                    PartialOutput1.Successors.Add(new ConnectionInfo(
                        data.VariableOutputs[1].NodeIndices[i].ConnectionType,
                        data.VariableOutputs[1].NodeIndices[i].Index,
                        nodes[data.VariableOutputs[1].NodeIndices[i].NodeId]));
                }
            }
            if (data.VariableOutputs[2] != null)
            {
                PartialOutput2.InteractArea = data.VariableOutputs[2].InteractArea;
                PartialOutput2.Type = data.VariableOutputs[2].VarType;
                for (int i = 0; i < data.VariableOutputs[2].NodeIndices.Count; i++)
                {
                    PartialOutput2.Successors.Add(new ConnectionInfo(
                        data.VariableOutputs[2].NodeIndices[i].ConnectionType,
                        data.VariableOutputs[2].NodeIndices[i].Index,
                        nodes[data.VariableOutputs[2].NodeIndices[i].NodeId]));
                }
            }
        }

        Selected = data.SelectedPopup;
        // A saved index of -1 or past the end of the current variable list selects no vector.
        if (Selected >= 0 && Selected < ParentTree.Variables.Count && ParentTree.Variables[Selected].VariableType == VarTypes.Vector)
        {
            WindowSize.height = 130f;
        }
    }

    /// <summary>
    /// Values are pushed down the outputs before the base instructions run, and only when something
    /// is connected and the tree has variables.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        if ((Output.Successors.Count > 0 || PartialOutput1.Successors.Count > 0 || PartialOutput2.Successors.Count > 0) && ParentTree.Variables.Count > 0)
        {
            ForceEvaluation(actor);
        }
        return base.GetInstructions(actor);
    }

    /// <summary>
    /// Forcefully propagates the value of the current variable across all the output paths.
    /// </summary>
    public void ForceEvaluation(EnemyActor actor)
    {
        // Dispatches on the selected variable's type so each successor gets the SetInput overload
        // of that type, always reading index 0, the whole value; Selected must be a valid index
        // here, as this switch does not check it.
        switch (ParentTree.Variables[Selected].VariableType)
        {
            case VarTypes.Bool:
                for (int i = 0; i < Output.Successors.Count; i++)
                {
                    (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, GetBool(0, actor), actor);
                }
                break;
            case VarTypes.Float:
                for (int i = 0; i < Output.Successors.Count; i++)
                {
                    (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, GetFloat(0, actor), actor);
                }
                break;
            case VarTypes.GameObject:
                for (int i = 0; i < Output.Successors.Count; i++)
                {
                    (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, GetObject(0, actor), actor);
                }
                break;
            case VarTypes.Int:
                for (int i = 0; i < Output.Successors.Count; i++)
                {
                    (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, GetInt(0, actor), actor);
                }
                break;
            case VarTypes.String:
                for (int i = 0; i < Output.Successors.Count; i++)
                {
                    (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, GetString(0, actor), actor);
                }
                break;
            case VarTypes.Vector:
                for (int i = 0; i < Output.Successors.Count; i++)
                {
                    (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index, GetVector(0, actor), actor);
                }
                // The partial outputs 1 and 2 carry the vector's x and y.
                for (int k = 1; k < VariableOutputs.Length; k++)
                {
                    // For a vector (3,4), successors of output 1 receive 3 and those of output 2
                    // receive 4 through GetFloat.
                    for (int i = 0; i < VariableOutputs[k].Successors.Count; i++)
                    {
                        (VariableOutputs[k].Successors[i].Node as IVariableInput).SetInput(VariableOutputs[k].Successors[i].Index, GetFloat(k, actor), actor);
                    }
                }
                break;
        }
    }

    public VarTypes GetCurrentType()
    {
        // Returns Void when nothing is selected or the tree has no variables.
        if (Selected < 0 || ParentTree.Variables.Count == 0)
            return VarTypes.Void;
        return ParentTree.Variables[Selected].VariableType;
    }

    /// <summary>
    /// Each getter records this node in LastUsedNodes and reads actor memory by the selected
    /// variable's name; only GetFloat uses index, and a missing name makes the lookup throw.
    /// </summary>
    public bool GetBool(int index, EnemyActor actor)
    {
        // Because the value is read on every call, ForceEvaluation records this node once per
        // successor it feeds.
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        string name = ParentTree.Variables[Selected].VarName;
        return actor.Memory[name].Bool;
    }

    public int GetInt(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        string name = ParentTree.Variables[Selected].VarName;
        return actor.Memory[name].Int;
    }

    public float GetFloat(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        string name = ParentTree.Variables[Selected].VarName;
        // The partial outputs 1 and 2 of a vector variable give its x and y.
        if (index > 0)
            return index == 1 ? actor.Memory[name].Vector.x : actor.Memory[name].Vector.y;
        return actor.Memory[name].Float;
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        string name = ParentTree.Variables[Selected].VarName;
        // Unlike GetFloat, index is not read here, so the vector is returned whole.
        return actor.Memory[name].Vector;
    }

    public GameObject GetObject(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        string name = ParentTree.Variables[Selected].VarName;
        return actor.Memory[name].GO;
    }

    public string GetString(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        string name = ParentTree.Variables[Selected].VarName;
        return actor.Memory[name].Str;
    }
}
