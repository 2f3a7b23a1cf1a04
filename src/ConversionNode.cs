/*
 * Turns a vector input into a float output inside the behaviour-tree graph; vector length is the
 * only conversion. The value moves by one of two paths. When a consumer pulls through GetFloat,
 * the node fetches the vector from its ancestor's GetVector and computes the result. When an
 * ancestor pushes through the Vector2 SetInput, the node stores the vector, computes the result
 * and forwards it to each successor's float SetInput. VecInput and FResult hold the latest operand
 * and result between those steps. Linking, unlinking and serialization use the same two-step click
 * state and SerializationIndex scheme as ConstantNode.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConversionNode : NodeBase, IVariableInput, IVariableOutput
{
    public InputVariableKnob Input;
    public OutputVariableKnob Output;
    /// <summary>
    /// Drives ProcessVarType, Evaluate, HandleInputGetting and SetInput. VectorToDistance is the
    /// only enum value, so each switch here has one live case.
    /// </summary>
    public ConversionType ConvertType;
    /// <summary>
    /// Latest vector, either pulled from the ancestor or pushed in through SetInput.
    /// </summary>
    public Vector2 VecInput;
    /// <summary>
    /// Result of the last Evaluate call; it only changes when Evaluate runs again.
    /// </summary>
    public float FResult;

    public Texture2D VarKnobTexture { get; set; }

    public InputVariableKnob[] VariableInputs
    {
        get
        {
            // A fresh array is built on each access, but it wraps the same Input knob, so changes
            // made through it reach the node.
            return new InputVariableKnob[] { Input };
        }
    }

    public OutputVariableKnob[] VariableOutputs
    {
        get
        {
            return new OutputVariableKnob[] { Output };
        }
    }

    public enum ConversionType {VectorToDistance }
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

    public ConversionNode(BehaviourTreeScriptableObject tree,Vector2 pos, Texture2D varTex, int id) : base(tree, id)
    {
        NodeName = "Variable Conversion Node";
        WindowSize = new Rect(pos, new Vector2(230, 80));
        VarKnobTexture = varTex;
        Output = new OutputVariableKnob();
        Input = new InputVariableKnob();
        // -1 means no knob has been clicked yet; the knob checks set it to 0.
        ClickIndex = -1;
        ConvertType = ConversionType.VectorToDistance;
        // The conversion fixes the types: Vector in, Float out.
        Input.Type = VarTypes.Vector;
        Output.Type = VarTypes.Float;
    }
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        Vector2 localPos = mousePos;
        localPos.x -= WindowSize.x;
        localPos.y -= WindowSize.y;
        if (Input.InteractArea.Contains(localPos))
        {
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 0;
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
            ClickType = ClickedKnobType.OutputVariable;
            ClickIndex = 0;
            return true;
        }
        return false;
    }

    public override void AssignNode(NodeBase node)
    {
        switch (ClickType)
        {
            case ClickedKnobType.InputVariable:
                if (node.ClickType != ClickedKnobType.OutputVariable)
                    return;
                // The partner is the output side, and the InputType overrides shown here return an
                // output's type. The link is refused unless that type matches the one the
                // conversion expects, Vector for VectorToDistance.
                ConnectionInfo inputInfo = new ConnectionInfo(ClickedKnobType.OutputVariable, node.ClickIndex, node);
                VarTypes nodeType = node.InputType(inputInfo);
                if (nodeType != ProcessVarType())
                    return;
                // An input keeps one ancestor, so an existing link is removed before the new one
                // is stored. The call back then lets the partner add this node to its successors.
                if (Input.Ancestor.Node != null)
                    RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
                Input.Ancestor = inputInfo;
                node.AssignNode(this);
                break;

            case ClickedKnobType.OutputVariable:
                if (node.ClickType != ClickedKnobType.InputVariable)
                    return;
                // Only the successor is added here. Calling this on the output side alone leaves
                // the input without an ancestor; a full link starts from the input side, whose
                // AssignNode calls back here.
                VariableOutputs[ClickIndex].Successors
                    .Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));



                break;
        }
    }
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        // Returns ConnectionInfo.zero when nothing is removed; no base removal runs in this
        // override.
        ConnectionInfo returnVal = ConnectionInfo.zero;
        switch (info.ConnectionType)
        {
            case ClickedKnobType.InputVariable:
                if (Input.Ancestor.Node == null)
                    return returnVal;

                // The ancestor drops its successor entry first. This node is passed as the target,
                // and info goes along as auxInfo so its Index says which input of this node the
                // entry points to.
                Input.Ancestor.Node.RemoveConnection(
                        new ConnectionInfo(
                            Input.Ancestor.ConnectionType,
                            Input.Ancestor.Index,
                            this), info);
                returnVal = Input.Ancestor;
                Input.Ancestor.Node = null;
                break;
            case ClickedKnobType.OutputVariable:
                // info.Index selects the output and must be 0, the only one. Entries match on the
                // target node and the target's input index from auxInfo, and j-- keeps the scan
                // aligned after each RemoveAt.
                for (int j = 0; j < VariableOutputs[info.Index].Successors.Count; j++)
                {
                    if (VariableOutputs[info.Index].Successors[j].Node == info.Node)
                        if (VariableOutputs[info.Index].Successors[j].Index == auxInfo.Index)
                        {
                            returnVal = VariableOutputs[info.Index].Successors[j];
                            VariableOutputs[info.Index].Successors.RemoveAt(j);
                            j--;
                        }
                }
                break;
        }
        return returnVal;
    }

    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputVariable)
            return TransformToGlobal(Input.InteractArea);
        if (type == ClickedKnobType.OutputVariable)
            return TransformToGlobal(Output.InteractArea);
        return base.GetHandleRect(type, ind);
    }
    public override VarTypes InputType(ConnectionInfo info)
    {
        return Output.Type;
    }

    public override void DisconnectAll()
    {
        // The node in the info may be null because the input branch of RemoveConnection reads the
        // ancestor from Input.
        if (Input.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), ConnectionInfo.zero);
        if(Output.Successors.Count>0)
        {
            // Asks each successor to drop its input link. A successor that removes inputs as this
            // class does calls back into this node's RemoveConnection and deletes the entry, so
            // going backwards keeps the shrinking list's indices valid.
            for (int i = Output.Successors.Count - 1; i >= 0; i--)
            {
                var successor = Output.Successors[i];
                successor.Node.RemoveConnection(
                    new ConnectionInfo(ClickedKnobType.InputVariable,
                                        successor.Index,null), ConnectionInfo.zero);
            }
        }
    }


    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized returnVal = base.SerializeNode();
        returnVal.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        // Both knob types are written here, but DeserializeClass leaves them as the constructor
        // set them.
        returnVal.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(Input.InteractArea,Input.Type);

        if(Input.Ancestor.Node!=null)
        {
            returnVal.VariableInputs[0].NodeIndices.Add(
                new BehaviourTreeScriptableObject.Connection_Serialized(
                    Input.Ancestor.Node.SerializationIndex,
                    Input.Ancestor.ConnectionType,
                    Input.Ancestor.Index));
        }

        returnVal.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        returnVal.VariableOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(Output.InteractArea,Output.Type);

        for (int i = 0; i < Output.Successors.Count; i++)
        {
            returnVal.VariableOutputs[0].NodeIndices.Add(
                new BehaviourTreeScriptableObject.Connection_Serialized(
                    Output.Successors[i].Node.SerializationIndex,
                    Output.Successors[i].ConnectionType,
                    Output.Successors[i].Index));
        }
        returnVal.ClassType = (int)BehaviourTreeScriptableObject.NodeType.ConversionNode;
        return returnVal;
    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        // Expects one VariableInputs and one VariableOutputs entry, as SerializeNode writes;
        // NodeId indexes the nodes list directly.
        Input.InteractArea = data.VariableInputs[0].InteractArea;
        if (data.VariableInputs[0].NodeIndices.Count > 0)
        {
            Input.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            Input.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
            Input.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
        }

        Output.InteractArea = data.VariableOutputs[0].InteractArea;
        for (int i = 0; i < data.VariableOutputs[0].NodeIndices.Count; i++)
        {
            Output.Successors.Add(
                new ConnectionInfo(data.VariableOutputs[0].NodeIndices[i].ConnectionType, 
                data.VariableOutputs[0].NodeIndices[i].Index, 
                nodes[data.VariableOutputs[0].NodeIndices[i].NodeId]));
        }
    }

    /// <summary>
    /// Reports the type the input must carry for the current conversion, or Void for a value the
    /// switch does not handle.
    /// </summary>
    public VarTypes ProcessVarType()
    {
        switch (ConvertType)
        {
            case ConversionType.VectorToDistance:
                return VarTypes.Vector;
        }
        return VarTypes.Void;
    }

    /// <summary>
    /// Computes FResult from VecInput; for example, (3, 4) gives a length of 5.
    /// </summary>
    public void Evaluate(EnemyActor act)
    {
        switch (ConvertType)
        {
            case ConversionType.VectorToDistance:
                FResult = VecInput.magnitude;
                break;
        }
    }

    /// <summary>
    /// Requires a connected input: the ancestor node is used as an IVariableOutput, and its
    /// GetVector supplies VecInput.
    /// </summary>
    public void HandleInputGetting(EnemyActor act)
    {
        switch (ConvertType)
        {
            case ConversionType.VectorToDistance:
                VecInput = (Input.Ancestor.Node as IVariableOutput).GetVector(Input.Ancestor.Index, act);
                break;
        }
    }
    public override void FixVariableTypes()
    {
        base.FixVariableTypes();
        // Sets Float as the output type again once the base pass has run.
        Output.Type = VarTypes.Float;
    }
    #region INTERFACING
    public bool GetBool(int index, EnemyActor actor)
    {
        throw new System.NotImplementedException();
    }

    public float GetFloat(int index, EnemyActor actor)
    {
        // Pull path: logs use, fetches the vector from the ancestor and then evaluates, so each
        // call reflects the ancestor's current vector.
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        HandleInputGetting(actor);
        Evaluate(actor);
        return FResult;
    }

    public int GetInt(int index, EnemyActor actor)
    {
        throw new System.NotImplementedException();
    }

    public GameObject GetObject(int index, EnemyActor actor)
    {
        throw new System.NotImplementedException();
    }

    public string GetString(int index, EnemyActor actor)
    {
        throw new System.NotImplementedException();
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        throw new System.NotImplementedException();
    }

    public void SetInput(int ind, string inp, EnemyActor act)
    {
        throw new System.NotImplementedException();
    }

    public void SetInput(int ind, GameObject inp, EnemyActor act)
    {
        throw new System.NotImplementedException();
    }

    public void SetInput(int ind, Vector2 inp, EnemyActor act)
    {
        // Push path: logs use and calls RecordVariableState for this node and actor before
        // VecInput is overwritten.
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        ParentTree.RecordVariableState(SerializationIndex, act);
        //there is only one possible implementation
        VecInput = inp;
        // The result is computed once, and the same float goes to every successor at the input
        // index its link records; for input (3, 4) each one receives 5.
        Evaluate(act);
        switch (ConvertType)
        {
            case ConversionType.VectorToDistance:
                
                for(int i =0;i<Output.Successors.Count;i++)
                {
                    (Output.Successors[i].Node as IVariableInput).SetInput(Output.Successors[i].Index,FResult,act);
                }
                break;

        }
    }

    public void SetInput(int ind, float inp, EnemyActor act)
    {
        throw new System.NotImplementedException();
    }

    public void SetInput(int ind, int inp, EnemyActor act)
    {
        throw new System.NotImplementedException();
    }

    public void SetInput(int ind, bool inp, EnemyActor act)
    {
        throw new System.NotImplementedException();
    }
    #endregion
}
