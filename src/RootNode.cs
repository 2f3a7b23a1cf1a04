/*
 * Defines the tree's root node, which has one flow output and no inputs. Gathering instructions
 * starts here: it takes the base list and then appends each linked successor's instructions in
 * link order. A link is added when a clicked flow output is paired with a flow input, and links
 * are saved and restored by node index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class RootNode: NodeBase, IFlowOutput
{
    public OutputFlowKnob Output; /// <summary> The output of a flow type. </summary>

    public RootNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D flowTex, int id) : base(tree, id)
    {
        WindowSize = new Rect(pos.x, pos.y, 100, 40);
        FlowKnobTexture = flowTex;
        NodeName = "Root";
        Output = new OutputFlowKnob();
    }

    /// <summary>
    /// A new array is built on each access, but its single element is always the shared Output
    /// knob.
    /// </summary>
    public OutputFlowKnob[] OutputFlow => new OutputFlowKnob[] { Output };

    public Texture2D FlowKnobTexture { get; set; }

    /// <summary>
    /// Moves the mouse into window space before testing the knob's window-relative area.
    /// </summary>
    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 mp = mousePos;
        mp.x -= WindowSize.x;
        mp.y -= WindowSize.y;
        if (Output.InteractArea.Contains(mp))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.OutputFlow;
            return true;
        }
            
        return false;
                
    }

    /// <summary>
    /// Adds a successor only when this side's flow output is paired with a flow input, and it does
    /// not call back to the other node.
    /// </summary>
    public override void AssignNode(NodeBase node)
    {
        base.AssignNode(node);
        if (ClickType == ClickedKnobType.OutputFlow && node.ClickType == ClickedKnobType.InputFlow)
        {
            Output.Successors.Add(new ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));
        }
    }
    /// <summary>
    /// The base result is kept unless a successor matches; every entry with the same node and an
    /// index equal to auxInfo.Index is removed.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo ret = base.RemoveConnection(info, info);
        if (info.ConnectionType==ClickedKnobType.OutputFlow)
        {
            for (int i = 0; i < Output.Successors.Count; i++)
            {
                if (Output.Successors[i].Node == info.Node)
                {
                    if (Output.Successors[i].Index == auxInfo.Index)
                    {
                        ret = Output.Successors[i];
                        Output.Successors.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
        return ret;
        
    }

    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.OutputFlow)
        {
            // Moves the knob's window-local area into global space by adding the window position.
            return new Rect(Output.InteractArea.position + WindowSize.position, Output.InteractArea.size);
        }

        return base.GetHandleRect(type, ind);
    }

    public override void DisconnectAll()
    {
        if (Output.Successors.Count>0)
        {
            // Walks backward because each successor's RemoveConnection may remove entries from
            // Output.Successors while the loop runs.
            for (int i = Output.Successors.Count - 1; i >= 0; i--)
            {
                ConnectionInfo inf = Output.Successors[i];
                inf.Node.RemoveConnection(inf, ConnectionInfo.zero);
            }
        }
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized ret = base.SerializeNode();
        ret.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        ret.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(Output.InteractArea, VarTypes.Void);
        for (int i = 0; i < Output.Successors.Count; i++)
        {
            ret.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(Output.Successors[i].Node.SerializationIndex,
                Output.Successors[i].ConnectionType,Output.Successors[i].Index));
        }
        ret.ClassType = 1;
        return ret;
    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        Output.InteractArea = data.FlowOutputs[0].InteractArea;
        // Successors are rebuilt in their saved order by looking up NodeId in nodes, which must
        // already hold every node.
        for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
        {
            Output.Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[i].ConnectionType,
                data.FlowOutputs[0].NodeIndices[i].Index, nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
        }
    }

    /// <summary>
    /// Successors that return null or an empty list add nothing, so the result is at least the base
    /// list.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> ret = base.GetInstructions(actor);///En la primera posicion añado el comportamiento inicial
        for (int i = 0; i < Output.Successors.Count; i++)
        {
            List<EnemyActor.AIInstruction> listado = Output.Successors[i].Node.GetInstructions(actor);
            if (listado!=null && listado.Count>0)
                ret.AddRange(listado);
        }
        return ret;

    }
}
