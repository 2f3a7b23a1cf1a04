/*
 * Supplies the GameObject of the actor the tree runs for to the variable inputs linked to it. It
 * has one output knob and no inputs, so it only takes part in links through its output. GetObject
 * answers pulls with actor.gameObject. Linking, unlinking and serialization loop over
 * VariableOutputs, which wraps the single VarActorObject knob.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CurrentActorVariableNode : NodeBase,IVariableOutput
{
    /// <summary>
    /// Cache behind VariableOutputs, filled on first access with whatever VarActorObject is at that
    /// moment; assigning VarActorObject later does not change the cached array.
    /// </summary>
    public OutputVariableKnob[] variableOutputs;
    public OutputVariableKnob VarActorObject;
    public Texture2D VarKnobTexture { get; set; }
    public OutputVariableKnob[] VariableOutputs { get
        {
            if (variableOutputs == null)
            {
                variableOutputs = new OutputVariableKnob[] {VarActorObject};
            }
            return variableOutputs;
        }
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

    public CurrentActorVariableNode(BehaviourTreeScriptableObject tree,Vector2 pos,Texture2D varTex,int id ) : base(tree,id)
    {
        NodeName = "Actor Node";
        WindowSize = new Rect(pos, new Vector2(200, 40));
        VarKnobTexture = varTex;
        VarActorObject = new OutputVariableKnob();
        ClickIndex = -1;
        ClickType = ClickedKnobType.None;
        // The output carries a GameObject; FixVariableTypes sets this type again.
        VarActorObject.Type = VarTypes.GameObject;
    }
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {

        // With no input knobs, an input click never registers on this node.
        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        // Shifts the mouse into window-local space, where the knob rects live.
        Vector2 localPos = mousePos;
        localPos.x -= WindowSize.x;
        localPos.y -= WindowSize.y;
        if(VarActorObject.InteractArea.Contains(localPos))
        {
            ClickType = ClickedKnobType.OutputVariable;
            ClickIndex = 0;
            return true;
        }
        return false;
    }

    public override void AssignNode(NodeBase node)
    {
        if (ClickType == ClickedKnobType.OutputVariable)
        {
            if (node.ClickType != ClickedKnobType.InputVariable)
                return;
            // ClickIndex is 0 after CheckOutputKnobClick. Only the successor is recorded here; the
            // input side sets its own ancestor.
            VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));

        }
    }

    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo returnVal = ConnectionInfo.zero;
        if (info.ConnectionType == ClickedKnobType.OutputVariable)
        {
            // info.Index picks the output. Entries match on the target node and auxInfo's input
            // index, and j-- keeps the scan aligned after RemoveAt.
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
        }
        return returnVal;
    }
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.OutputVariable)
            return TransformToGlobal(VariableOutputs[ind].InteractArea);
        return base.GetHandleRect(type, ind);
    }

    public override VarTypes InputType(ConnectionInfo info)
    {
        // Reports the type of the output named by info.Index, which is GameObject for the only
        // output.
        return VariableOutputs[info.Index].Type;
    }

    public override void DisconnectAll()
    {
        // Each successor is asked to drop its input link. One that does so as ConversionNode does
        // calls back here and deletes the entry, which is why the inner loop runs backwards.
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            if(VariableOutputs[i].Successors.Count>0)
                for(int j = VariableOutputs[i].Successors.Count - 1; j >= 0; j--)
                {
                    var successor = VariableOutputs[i].Successors[j];
                    successor.Node.RemoveConnection(
                        new ConnectionInfo(ClickedKnobType.InputVariable, 
                                            successor.Index,null), ConnectionInfo.zero);
                }
        }
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized returnVal = base.SerializeNode();
        // Writes one entry per output, holding its type and, for each successor, a
        // SerializationIndex, knob type and index.
        returnVal.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            var varOut = VariableOutputs[i];
            returnVal.VariableOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(varOut.InteractArea, varOut.Type);
            for (int j = 0; j < varOut.Successors.Count; j++)
            {
                returnVal.VariableOutputs[i].NodeIndices.Add(
                    new BehaviourTreeScriptableObject.Connection_Serialized(
                        varOut.Successors[j].Node.SerializationIndex,
                        varOut.Successors[j].ConnectionType,
                        varOut.Successors[j].Index));
            }
        }
        returnVal.ClassType = (int)BehaviourTreeScriptableObject.NodeType.CurrentActorVariableNode;
        return returnVal;
    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        // data.VariableOutputs must not have more entries than VariableOutputs. Output types are
        // not read back here; FixVariableTypes restores GameObject.
        for (int i = 0; i < data.VariableOutputs.Length; i++)
        {
            var varOut = VariableOutputs[i];
            varOut.InteractArea = data.VariableOutputs[i].InteractArea;
            for (int j = 0; j < data.VariableOutputs[i].NodeIndices.Count; j++)
            {
                varOut.Successors.Add(
                        new ConnectionInfo(data.VariableOutputs[i].NodeIndices[j].ConnectionType,
                                        data.VariableOutputs[i].NodeIndices[j].Index,
                                        nodes[data.VariableOutputs[i].NodeIndices[j].NodeId]));
            }
        }
    }

    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        return base.GetInstructions(actor);
    }

    public override void FixVariableTypes()
    {
        base.FixVariableTypes();
        VarActorObject.Type = VarTypes.GameObject;
    }

    #region INTERFACE
    public bool GetBool(int index, EnemyActor actor)
    {
        throw new NotImplementedException();
    }

    public float GetFloat(int index, EnemyActor actor)
    {
        throw new NotImplementedException();
    }

    public int GetInt(int index, EnemyActor actor)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns the actor the tree is evaluated for. The index is ignored, and unlike the other
    /// nodes' getters no use is logged.
    /// </summary>
    public GameObject GetObject(int index, EnemyActor actor)
    {
        return actor.gameObject;
    }

    public string GetString(int index, EnemyActor actor)
    {
        throw new NotImplementedException();
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        throw new NotImplementedException();
    }
    #endregion
}
