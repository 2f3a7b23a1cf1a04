/*
 * Editor node of a behaviour tree graph that writes values into an enemy's memory under the name
 * of the variable chosen by Selected. It has three variable inputs and no outputs: the main input
 * takes the whole value, and two partial inputs take a vector variable's x and y as floats.
 * Connecting starts here on the input side, which checks the partner's output type, replaces any
 * old link and calls the partner back. Removal likewise notifies the partner before clearing. At
 * run time an output node such as VariableAccesNode calls the SetInput overload that matches the
 * value's type.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A simple node that assigns the behaviour tree variable.
/// </summary>
public class VariableAssignNode : NodeBase, IVariableInput
{
    public override Color NormalColor { get { return VariableAccesNode.VarNormalColor; } }
    public override Color ActiveColor { get { return VariableAccesNode.VarSelectedColor; } }
    public InputVariableKnob[] VariableInputs
    {
        get
        {
            // Index order 0, 1, 2 matches ClickIndex and the info indices used by the other
            // methods.
            return new InputVariableKnob[] { VarInput, PartialVarInput1, PartialVarInput2 };
        }
    }
    public Texture2D VarKnobTexture
    {
        get;
        set;
    }
    public InputVariableKnob VarInput;
    public InputVariableKnob PartialVarInput1;
    public InputVariableKnob PartialVarInput2;
    public int Selected;
    public VariableAssignNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, int id) : base(tree, id)
    {
        NodeName = "Variable Assign";
        VarInput = new InputVariableKnob();
        PartialVarInput1 = new InputVariableKnob();
        PartialVarInput2 = new InputVariableKnob();
        WindowSize = new Rect(pos.x, pos.y, 230, 75);
        // Knob types follow the tree's first variable, as in VariableAccesNode, but this window
        // grows from 75 to 115 for a vector.
        if (tree.Variables.Count > 0)
        {
            VarInput.Type = tree.Variables[0].VariableType;
            if (VarInput.Type == VarTypes.Vector)
            {
                WindowSize.height = 115;
                PartialVarInput1.Type = VarTypes.Float;
                PartialVarInput2.Type = VarTypes.Float;
            }
            else
            {
                PartialVarInput1.Type = VarTypes.Void;
                PartialVarInput2.Type = VarTypes.Void;
            }
        }
        VarKnobTexture = varTex;
        ClickIndex = -1;
    }

    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        Vector2 calcMousePos = mousePos;
        calcMousePos.x -= WindowSize.x;
        calcMousePos.y -= WindowSize.y;

        if (VarInput.InteractArea.Contains(calcMousePos))
        {
            // Coordinates are window-local, and the main input is clickable whatever the variable
            // type.
            this.ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 0;
            return true;
        }
         // The partial inputs are hit-tested only while the selected variable is a vector, judged
         // by Selected rather than by the knob types.
         if (GetCurretType() == VarTypes.Vector)
         {
            if (PartialVarInput1.InteractArea.Contains(calcMousePos))
            {
                ClickType = ClickedKnobType.InputVariable;
                ClickIndex = 1;
                return true;
            }

            if (PartialVarInput2.InteractArea.Contains(calcMousePos))
            {
                ClickType = ClickedKnobType.InputVariable;
                ClickIndex = 2;
                return true;
            }
        }

        return false;
    }

    public override void AssignNode(NodeBase node)
    {
        if (this.ClickType == ClickedKnobType.InputVariable)
        {
            if (node.ClickType != ClickedKnobType.OutputVariable)
                return;

            // The partner's InputType gives the type of the output knob it clicked; a mismatch,
            // such as a whole vector onto a partial float input, makes no link.
            ConnectionInfo info = new ConnectionInfo(ClickedKnobType.OutputVariable, node.ClickIndex, node);
            VarTypes type = node.InputType(info);
            if (type != VariableInputs[ClickIndex].Type)
                return;
            // Each input holds one ancestor, so an old link is removed first; calling
            // node.AssignNode afterwards lets the partner add this node to its successors.
            if (VariableInputs[ClickIndex].Ancestor.Node != null)
            {
                RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
            }
            VariableInputs[ClickIndex].Ancestor = info;
            node.AssignNode(this);
        }
    }

    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        // No base removal is done, and connection types other than InputVariable return an empty
        // info.
        ConnectionInfo returnInfo = new ConnectionInfo();
        if (info.ConnectionType == ClickedKnobType.InputVariable)
        {
            if (this.VariableInputs[info.Index].Ancestor.Node == null)
                return returnInfo;
            // The partner gets its own output knob in the first info and this input's info as
            // auxInfo, so it removes only the link to this exact input before the local ancestor
            // is cleared.
            this.VariableInputs[info.Index].Ancestor.Node.RemoveConnection(
                   new ConnectionInfo(VariableInputs[info.Index].Ancestor.ConnectionType, VariableInputs[info.Index].Ancestor.Index, this),
                   info);
            returnInfo = VariableInputs[info.Index].Ancestor;
            VariableInputs[info.Index].Ancestor.Node = null;

        }

        return returnInfo;
    }

    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputVariable)
        {
            // ind picks the main or a partial input's area, returned in global coordinates.
            return TransformToGlobal(VariableInputs[ind].InteractArea);
        }

        return base.GetHandleRect(type, ind);
    }

    public override void DisconnectAll()
    {
        for (int i=0;i<VariableInputs.Length;i++)
        {
            if (VariableInputs[i].Ancestor.Node != null)
            {
                // The node in the info is null because RemoveConnection reads only the connection
                // type and index.
                RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, i, null), ConnectionInfo.zero);
            }
        }
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized node_serialized = base.SerializeNode();

        // All three inputs are saved, each with at most one link since an input has a single
        // ancestor.
        node_serialized.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[3];
        for (int i=0;i<VariableInputs.Length;i++)
        {
            node_serialized.VariableInputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(VariableInputs[i].InteractArea, VariableInputs[i].Type);
            if (VariableInputs[i].Ancestor.Node != null)
            {
                node_serialized.VariableInputs[i].NodeIndices.Add(
                    new BehaviourTreeScriptableObject.Connection_Serialized(this.VariableInputs[i].Ancestor.Node.SerializationIndex, this.VariableInputs[i].Ancestor.ConnectionType, this.VariableInputs[i].Ancestor.Index));
            }
        }
        node_serialized.ClassType = 4;
        node_serialized.SelectedPopup = Selected;
        return node_serialized;
    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        // The loop follows the saved array's length, which SerializeNode writes as three.
        for (int i=0;i<data.VariableInputs.Length;i++)
        {
            VariableInputs[i].InteractArea = data.VariableInputs[i].InteractArea;
            if (data.VariableInputs[i].NodeIndices.Count > 0)
            {
                // NodeId indexes the nodes list passed in, and only the first saved link is read.
                VariableInputs[i].Ancestor.Node = nodes[data.VariableInputs[i].NodeIndices[0].NodeId];
                VariableInputs[i].Ancestor.ConnectionType = data.VariableInputs[i].NodeIndices[0].ConnectionType;
                VariableInputs[i].Ancestor.Index = data.VariableInputs[i].NodeIndices[0].Index;
            }
        }
        Selected = data.SelectedPopup;
        // This restores a height of 130, while a new vector node starts at 115. A saved index of -1
        // or past the end of the current variable list selects no vector.
        if (Selected >= 0 && Selected < ParentTree.Variables.Count && ParentTree.Variables[Selected].VariableType == VarTypes.Vector)
        {
            WindowSize.height = 130f;
        }
    }
    public override VarTypes InputType(ConnectionInfo info)
    {
        // The answer is the selected variable's type, whichever knob the info names.
        return GetCurretType();
    }
    public VarTypes GetCurretType()
    {
        if (ParentTree.Variables.Count == 0 || Selected < 0)
            return VarTypes.Void;
        return ParentTree.Variables[Selected].VariableType;
    }
    /// <summary>
    /// Each overload writes only when the selected variable has the matching type, and also sets
    /// the memory entry's Type; ind is used only by the float overload, where partial inputs 1 and 2
    /// set a vector variable's x and y.
    /// </summary>
    public void SetInput(int ind, bool inp, EnemyActor act)
    {
        // Each overload records this node in LastUsedNodes before the type check, so a call that
        // writes nothing is still recorded.
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ParentTree.Variables.Count > 0 && ParentTree.Variables[Selected].VariableType == VarTypes.Bool)
        {
            act.Memory[ParentTree.Variables[Selected].VarName].Bool = inp;
            act.Memory[ParentTree.Variables[Selected].VarName].Type = VarTypes.Bool;
        }
    }

    public void SetInput(int ind, int inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ParentTree.Variables.Count > 0 && ParentTree.Variables[Selected].VariableType == VarTypes.Int)
        {
            act.Memory[ParentTree.Variables[Selected].VarName].Int = inp;
            act.Memory[ParentTree.Variables[Selected].VarName].Type = VarTypes.Int;
        }
    }

    public void SetInput(int ind, float inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ParentTree.Variables.Count > 0 && ParentTree.Variables[Selected].VariableType == VarTypes.Float)
        {
            act.Memory[ParentTree.Variables[Selected].VarName].Float = inp;
            act.Memory[ParentTree.Variables[Selected].VarName].Type = VarTypes.Float;
        }
        else if (ParentTree.Variables.Count > 0 && ParentTree.Variables[Selected].VariableType == VarTypes.Vector && (ind == 1 || ind == 2))
        {
            // For a vector (3,4), ind 2 with 7 gives (3,7), while ind 0 with a vector variable
            // writes nothing.
            Vector2 vec = act.Memory[ParentTree.Variables[Selected].VarName].Vector;
            if (ind == 1)
                vec.x = inp;
            else
                vec.y = inp;
            act.Memory[ParentTree.Variables[Selected].VarName].Vector = vec;
            act.Memory[ParentTree.Variables[Selected].VarName].Type = VarTypes.Vector;
        }
    }

    public void SetInput(int ind, Vector2 inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ParentTree.Variables.Count > 0 && ParentTree.Variables[Selected].VariableType == VarTypes.Vector)
        {
            // The whole vector replaces both components at once, unlike the partial float writes.
            act.Memory[ParentTree.Variables[Selected].VarName].Vector = inp;
            act.Memory[ParentTree.Variables[Selected].VarName].Type = VarTypes.Vector;
        }
    }

    public void SetInput(int ind, string inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ParentTree.Variables.Count > 0 && ParentTree.Variables[Selected].VariableType == VarTypes.String)
        {
            act.Memory[ParentTree.Variables[Selected].VarName].Str = inp;
            act.Memory[ParentTree.Variables[Selected].VarName].Type = VarTypes.String;
        }
    }

    public void SetInput(int ind, GameObject inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (ParentTree.Variables.Count > 0 && ParentTree.Variables[Selected].VariableType == VarTypes.GameObject)
        {
            act.Memory[ParentTree.Variables[Selected].VarName].GO = inp;
            act.Memory[ParentTree.Variables[Selected].VarName].Type = VarTypes.GameObject;
        }
    }
}
