/*
 * Defines an editor node that accepts a single incoming flow link and has no outputs. When asked
 * for instructions, it adds a Pass action after whatever the base node returns. Clicking its flow
 * input records the knob so AssignNode can store the ancestor and call back into the other node.
 * RemoveConnection, DisconnectAll and the serialize pair keep that one link in step with the other
 * end.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassActionNode : NodeBase, IFlowInput
{
    public PassActionNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D flowTex, int id) : base(tree, id)
    {
        NodeName = "Pass action Node";
        FlowKnobTexture = flowTex;
        // The window rectangle's top-left corner is the origin that click positions are made
        // relative to; the knob must exist before any click test, handle lookup or load.
        WindowSize = new Rect(pos.x, pos.y, 150, 45);
        FlowInput = new InputFlowKnob();

        // ClickIndex starts at -1 until a click on the flow input sets it to 0.
        ClickIndex = -1;
    }

    /*********Settable Stuff************/
    public Texture2D FlowKnobTexture { get; set; }

    public override Color NormalColor => MoveNode.ActNormalColor;
    public override Color ActiveColor => MoveNode.ActActiveColor;

    /*********Implementations for input and output knobs************/
    public InputFlowKnob InputFlow => FlowInput;

    /*********Member variables************/
    public InputFlowKnob FlowInput;

    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        Vector2 maskedMousePos = mousePos;
        maskedMousePos.x -= WindowSize.x;
        maskedMousePos.y -= WindowSize.y;

        if (FlowInput.InteractArea.Contains(maskedMousePos))
        {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Always returns false: with no output knob, a link cannot be dragged out from this node.
    /// </summary>
    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        return false;
    }

    public override void AssignNode(NodeBase node)
    {
        // The base class gets the call first; the checks below then accept only this node's flow
        // input paired with another node's flow output.
        base.AssignNode(node);

        if (ClickType != ClickedKnobType.InputFlow || node.ClickType != ClickedKnobType.OutputFlow)
        {
            return;
        }

        //if already has an input flow, has to remove that connection first
        if (InputFlow.Ancestor.Node != null)
        {
            // An existing ancestor is cut from both ends before the new link is stored, since the
            // input holds only one.
            RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
        }

        InputFlow.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
        node.AssignNode(this);
    }

    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo result = base.RemoveConnection(info, auxInfo);

        if (info.ConnectionType == ClickedKnobType.InputFlow)
        {
            if (InputFlow.Ancestor.Node == null)
            {
                return result;
            }

            // The ancestor is asked to drop this node from its output; passing info as auxInfo
            // gives it the input index to match.
            InputFlow.Ancestor.Node.RemoveConnection(new ConnectionInfo(InputFlow.Ancestor.ConnectionType, InputFlow.Ancestor.Index, this), info);
            result = InputFlow.Ancestor;
            InputFlow.Ancestor.Node = null;
        }

        return result;
    }

    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow)
        {
            return TransformToGlobal(FlowInput.InteractArea);
        }

        return base.GetHandleRect(type, ind);
    }

    public override void DisconnectAll()
    {
        if (FlowInput.Ancestor.Node != null)
        {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);
        }
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized res = base.SerializeNode();

        //serialize input flow
        res.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        if (FlowInput.Ancestor.Node != null)
        {
            //add connection index
            res.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                FlowInput.Ancestor.Node.SerializationIndex,
                FlowInput.Ancestor.ConnectionType,
                FlowInput.Ancestor.Index));
        }

        // ClassType records which node class the saved data belongs to, so a loader can tell a
        // pass node from the others.
        res.ClassType = (int)BehaviourTreeScriptableObject.NodeType.PassActionNode;

        return res;
    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        //deserialize input flow
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            // Only the first stored connection is restored, because the input holds one ancestor.
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }
    }

    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> vs = base.GetInstructions(actor);
        // The Pass instruction is appended after the base list, so it always comes last.
        vs.Add(new EnemyActor.AIInstruction { Type = EnemyActor.ActionTypes.Pass });
        return vs;
    }
}
