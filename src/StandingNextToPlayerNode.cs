/*
 * Behaviour tree node that, when asked for instructions, checks whether any living, targetable
 * actor of another affiliation stands on a waypoint linked to the evaluating actor's current
 * waypoint by a non-aerial link. GetInstructions runs Evaluate, which stores the first such actor
 * in ActorObject. It then pushes the boolean result and that object into the inputs wired to the
 * two variable outputs, and collects instructions from either the found or the not-found flow
 * branch. The editor side keeps one flow input, two flow outputs and two variable outputs. Click
 * checks, AssignNode, RemoveConnection, serialization and deserialization all use the same 0/1
 * index order as the array properties.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Node type that handles when the target is standing near the actor, in a adjacent node</summary>
public class StandingNextToPlayerNode : NodeBase, IVariableOutput, IFlowInput, IFlowOutput
{
    /// <summary>Check if standing output knob</summary>
    public OutputVariableKnob IsPlayerKnob = new OutputVariableKnob();
    /// <summary>The object standing near the actor, used for variable indexing</summary>
    public OutputVariableKnob PlayerObjectKnob = new OutputVariableKnob();
    /// <summary>Flow input knob</summary>
    public InputFlowKnob FlowInput = new InputFlowKnob();
    /// <summary>Player found flow knob</summary>
    public OutputFlowKnob PlayerFoundKnob = new OutputFlowKnob();
    /// <summary>Player not found flow knob</summary>
    public OutputFlowKnob NoPlayerKnob = new OutputFlowKnob();
    /// <summary>The gameobject that was found</summary>
    public GameObject ActorObject;
    /// <summary>Constructor for behaviour tree node</summary>
    /// <param name="tree">Tree this node belongs to</param>
    /// <param name="pos">Node position</param>
    /// <param name="varTex">Texture for data output knobs</param>
    /// <param name="flowTex">Texture for flow output knobs</param>
    /// <param name="id">Node instance ID</param>
    public StandingNextToPlayerNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) 
        : base(tree, id)
    {
        NodeName = "Is standing next to oponent";
        WindowSize = new Rect(pos.x, pos.y, 260, 130);
        VarKnobTexture = varTex;
        FlowKnobTexture = flowTex;
        IsPlayerKnob = new OutputVariableKnob();
        FlowInput = new InputFlowKnob();
        PlayerFoundKnob = new OutputFlowKnob();
        NoPlayerKnob = new OutputFlowKnob();
        PlayerObjectKnob = new OutputVariableKnob();
        // ClickIndex stays -1 until a knob click sets it to 0 or 1.
        ClickIndex = -1;
        // These fixed types match what InputType reports for indices 0 and 1. They are also what
        // FixVariableTypes restores.
        IsPlayerKnob.Type = VarTypes.Bool;
        PlayerObjectKnob.Type = VarTypes.GameObject;
    }
    /// <summary>The texture used to display variable knob connections</summary>
    public Texture2D VarKnobTexture { get; set; }
    /// <summary>The texture used to display flow knob connections</summary>
    public Texture2D FlowKnobTexture { get; set; }
    /// <summary>Variable output knobs property, returns array containing both output knobs</summary>
    public OutputVariableKnob[] VariableOutputs { get { return new OutputVariableKnob[] { IsPlayerKnob, PlayerObjectKnob }; } }
    /// <summary>Input flow knob property, returns the only flow knob</summary>
    public InputFlowKnob InputFlow { get { return FlowInput; } }
    /// <summary>Output flow knobs property, returns array containing the both knobs</summary>
    public OutputFlowKnob[] OutputFlow { get { return new OutputFlowKnob[] { PlayerFoundKnob, NoPlayerKnob }; } }
    /// <summary>Overrides the method to check for input knob clicks</summary>
    /// <param name="mousePos">Mouse position</param>
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Knob areas are stored relative to the node window, so the mouse position is shifted by
        // the window origin first. For example, a mouse at (150, 90) over a window at (100, 50) is
        // tested as (50, 40).
        Vector2 pos = mousePos;
        pos.x -= WindowSize.x;
        pos.y -= WindowSize.y;
        // The single flow input is the only input knob, so index 0 is always used.
        if(FlowInput.InteractArea.Contains(pos))
        {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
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
        // The tests run in order and the first knob that contains the point wins. Variable index 0
        // is the boolean knob and 1 the object knob, matching the VariableOutputs array order.
        if(IsPlayerKnob.InteractArea.Contains(pos))
        {
            ClickType = ClickedKnobType.OutputVariable;
            ClickIndex = 0;
            return true;
        }
        if(PlayerObjectKnob.InteractArea.Contains(pos))
        {
            ClickType = ClickedKnobType.OutputVariable;
            ClickIndex = 1;
            return true;
        }
        // Flow index 0 is the found branch and 1 the not-found branch, matching the OutputFlow
        // array order and the order used in serialization.
        if(PlayerFoundKnob.InteractArea.Contains(pos))
        {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 0;
            return true;
        }
        if(NoPlayerKnob.InteractArea.Contains(pos))
        {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 1;
            return true;
        }
        return false;
    }
    /// <summary>Overrides the method to assign a newly created connection, depending on the selected knobs</summary>
    /// <param name="node">The other node</param>
    public override void AssignNode(NodeBase node)
    {
        // The clicked knob type of each node decides the branch. A pairing of mismatched types
        // returns without change.
        if(ClickType == ClickedKnobType.InputFlow)
        {
            if (node.ClickType != ClickedKnobType.OutputFlow)
                return;
            // A flow input holds one ancestor only, so an existing link is removed first. That
            // also clears the matching successor entry on the old ancestor.
            if(FlowInput.Ancestor.Node != null)
                RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
            FlowInput.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
            // Calling back with this node lets the other node, whose ClickType is OutputFlow,
            // append this node to its own successor list.
            node.AssignNode(this);
        }
        else if(ClickType == ClickedKnobType.OutputFlow)
        {
            if (node.ClickType != ClickedKnobType.InputFlow)
                return;
            // OutputFlow builds a new array on each call, but its elements are the knob objects
            // themselves. Adding to Successors therefore changes the stored knob. This branch
            // records only this node's side of the link.
            OutputFlow[ClickIndex].Successors.Add(new ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));
        }
        else if(ClickType == ClickedKnobType.OutputVariable)
        {
            if (node.ClickType != ClickedKnobType.InputVariable)
                return;
            // ClickIndex picks the boolean (0) or object (1) output. The entry stores the other
            // node's input index so RemoveConnection can match it later.
            VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));
        }
    }
    /// <summary>Overrides the node removal method, remove connection infos from knobs</summary>
    /// <param name="info">Connection information</param>
    /// <param name="auxInfo">Auxiliar information</param>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        // The default ConnectionInfo is returned when nothing is removed; InputVariable and
        // unknown types reach this directly.
        ConnectionInfo a = new ConnectionInfo();
        switch (info.ConnectionType)
        {
            case ClickedKnobType.InputFlow:
                if (FlowInput.Ancestor.Node == null)
                    return a;
                // The ancestor is asked to drop its successor entry for this node. Passing info as
                // the auxiliary argument lets the ancestor match on info.Index, which is the input
                // index (0) it stored when the link was made.
                FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
                a = FlowInput.Ancestor;
                // Clearing the ancestor is done after the call, so the ancestor's reference is
                // still readable while it is being notified.
                FlowInput.Ancestor.Node = null;
                break;
            case ClickedKnobType.OutputFlow:
                // info.Index selects which flow output to clean. An entry is removed only when
                // both the node and the stored input index (auxInfo.Index) match.
                for (int i = 0; i < OutputFlow[info.Index].Successors.Count; i++)
                {
                    if(OutputFlow[info.Index].Successors[i].Node == info.Node)
                        if(OutputFlow[info.Index].Successors[i].Index == auxInfo.Index)
                        {
                            a = OutputFlow[info.Index].Successors[i];
                            OutputFlow[info.Index].Successors.RemoveAt(i);
                            // Stepping back after RemoveAt keeps the next entry, which shifted
                            // into slot i, from being skipped. If several entries match, the last
                            // one removed is returned.
                            i--;
                        }
                }
                break;
            case ClickedKnobType.OutputVariable:
                // Only indices 0 and 1 exist, so any other index removes nothing.
                if (info.Index < 2)
                {
                    for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++)
                    {
                        if (VariableOutputs[info.Index].Successors[i].Node == info.Node)
                            if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index)
                            {
                                a = VariableOutputs[info.Index].Successors[i];
                                VariableOutputs[info.Index].Successors.RemoveAt(i);
                                i--;
                            }
                    }
                }
                break;
        }
        return a;
    }
    /// <summary>Overriding handle rectangle method to return a square around the specified knob</summary>
    /// <param name="type">Knob type</param>
    /// <param name="ind">Knob index</param>
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        // Returns the knob area in editor coordinates. Unknown knob types, or a flow input index
        // other than 0, fall back to the base rectangle.
        if (type == ClickedKnobType.InputFlow && ind == 0)
            return TransformToGlobal(FlowInput.InteractArea);
        if (type == ClickedKnobType.OutputFlow)
            return TransformToGlobal(OutputFlow[ind].InteractArea);
        if (type == ClickedKnobType.OutputVariable)
            return TransformToGlobal(VariableOutputs[ind].InteractArea);
        return base.GetHandleRect(type, ind);
    }
    /// <summary>Overrides type getter, returning the type of the indexed variable output</summary>
    /// <param name="info">Connection information</param>
    public override VarTypes InputType(ConnectionInfo info)
    {
        // Index 0 is the boolean knob and 1 the object knob; any other index yields Void.
        if (info.Index == 0)
            return IsPlayerKnob.Type;
        else if (info.Index == 1)
            return PlayerObjectKnob.Type;
        return VarTypes.Void;
    }
    /// <summary>Overriding the method to remove all connections from the node</summary>
    public override void DisconnectAll()
    {
        // The info carries a null node because the input-flow case only uses it as the auxiliary
        // argument sent to the ancestor. The ancestor then matches this node by reference and
        // input index 0.
        if (FlowInput.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), FlowInput.Ancestor);
        if(PlayerFoundKnob.Successors.Count > 0)
        {
            for (int i = PlayerFoundKnob.Successors.Count - 1; i >= 0; i--)
            {
                ConnectionInfo inf = PlayerFoundKnob.Successors[i];
                // Each successor is told to drop its input link from this node; the loop runs from
                // the end, so entries the callee removes from this list do not skip any others.
                inf.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, inf.Index, this), inf);
            }
        }
        // Each successor, on dropping its input link, calls back into this node's OutputFlow case.
        // Its stored ancestor index (1 here) selects this knob, so the entry is removed from the
        // list being walked.
        if (NoPlayerKnob.Successors.Count > 0)
        {
            for (int i = NoPlayerKnob.Successors.Count - 1; i >= 0; i--)
            {
                ConnectionInfo inf = NoPlayerKnob.Successors[i];
                inf.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, inf.Index, this), inf);
            }
        }
        // Both variable outputs are cleared the same way. Each successor's InputVariable link is
        // removed, which calls back into the OutputVariable case above.
        for (int k = 0; k < 2; k++)
        {
            if (VariableOutputs[k].Successors.Count > 0)
            {
                for (int i = VariableOutputs[k].Successors.Count - 1; i >= 0; i--)
                {
                    ConnectionInfo inf = VariableOutputs[k].Successors[i];
                    inf.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, inf.Index, this), inf);
                }
            }
        }
    }
    /// <summary>Overriding node serialization method to save custom node data</summary>
    /// <returns>Serialized node object, with the serializable node information</returns>
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        // The connections of each knob are saved as the other node's SerializationIndex, the
        // connection type and the knob index. DeserializeClass reads them back from the same array
        // slots.
        BehaviourTreeScriptableObject.Node_Serialized a = base.SerializeNode();
        a.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        if(FlowInput.Ancestor.Node != null)
        {
            a.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        }

        // Slot 0 must hold the found branch and slot 1 the not-found branch, since
        // DeserializeClass restores them in that order.
        a.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[2];
        a.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(PlayerFoundKnob.InteractArea, VarTypes.Void);
        for (int i = 0; i < PlayerFoundKnob.Successors.Count; i++)
        {
            a.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(PlayerFoundKnob.Successors[i].Node.SerializationIndex, PlayerFoundKnob.Successors[i].ConnectionType, PlayerFoundKnob.Successors[i].Index));
        }
        a.FlowOutputs[1] = new BehaviourTreeScriptableObject.IO_Serialized(NoPlayerKnob.InteractArea, VarTypes.Void);
        for (int i = 0; i < NoPlayerKnob.Successors.Count; i++)
        {
            a.FlowOutputs[1].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(NoPlayerKnob.Successors[i].Node.SerializationIndex, NoPlayerKnob.Successors[i].ConnectionType, NoPlayerKnob.Successors[i].Index));
        }

        // Slot 0 holds the boolean knob and slot 1 the object knob, each with its current type.
        a.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[2];
        a.VariableOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(IsPlayerKnob.InteractArea, IsPlayerKnob.Type);
        for (int i = 0; i < IsPlayerKnob.Successors.Count; i++)
        {
            a.VariableOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(IsPlayerKnob.Successors[i].Node.SerializationIndex, IsPlayerKnob.Successors[i].ConnectionType, IsPlayerKnob.Successors[i].Index));
        }
        a.VariableOutputs[1] = new BehaviourTreeScriptableObject.IO_Serialized(PlayerObjectKnob.InteractArea, PlayerObjectKnob.Type);
        for (int i = 0; i < PlayerObjectKnob.Successors.Count; i++)
        {
            a.VariableOutputs[1].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(PlayerObjectKnob.Successors[i].Node.SerializationIndex, PlayerObjectKnob.Successors[i].ConnectionType, PlayerObjectKnob.Successors[i].Index));
        }
        // The ClassType tag records which node class this data belongs to.
        a.ClassType = (int)BehaviourTreeScriptableObject.NodeType.StandingNextToPlayerNode;
        return a;
    }
    /// <summary>Overriding the method deserialize node data</summary>
    /// <param name="data">The serialized node object loaded from disk</param>
    /// <param name="nodes">List of all newly deserialized nodes, including this one</param>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        // NodeId values index straight into nodes, so every node must already exist in that list
        // at its SerializationIndex position before any links are resolved.
        base.DeserializeClass(data, nodes);
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        // Only the first saved entry is used, since a flow input keeps a single ancestor.
        if(data.FlowInput.NodeIndices.Count > 0)
        {
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = (ClickedKnobType)data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }

        PlayerFoundKnob.InteractArea = data.FlowOutputs[0].InteractArea;
        for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
        {
            PlayerFoundKnob.Successors.Add(new ConnectionInfo((ClickedKnobType)data.FlowOutputs[0].NodeIndices[i].ConnectionType, data.FlowOutputs[0].NodeIndices[i].Index, nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
        }
        NoPlayerKnob.InteractArea = data.FlowOutputs[1].InteractArea;
        for (int i = 0; i < data.FlowOutputs[1].NodeIndices.Count; i++)
        {
            NoPlayerKnob.Successors.Add(new ConnectionInfo((ClickedKnobType)data.FlowOutputs[1].NodeIndices[i].ConnectionType, data.FlowOutputs[1].NodeIndices[i].Index, nodes[data.FlowOutputs[1].NodeIndices[i].NodeId]));
        }

        IsPlayerKnob.InteractArea = data.VariableOutputs[0].InteractArea;
        // The saved types are restored as stored; FixVariableTypes resets them to Bool and
        // GameObject.
        IsPlayerKnob.Type = data.VariableOutputs[0].VarType;
        for (int i = 0; i < data.VariableOutputs[0].NodeIndices.Count; i++)
        {
            IsPlayerKnob.Successors.Add(new ConnectionInfo((ClickedKnobType)data.VariableOutputs[0].NodeIndices[i].ConnectionType, data.VariableOutputs[0].NodeIndices[i].Index, nodes[data.VariableOutputs[0].NodeIndices[i].NodeId]));
        }
        PlayerObjectKnob.InteractArea = data.VariableOutputs[1].InteractArea;
        PlayerObjectKnob.Type = data.VariableOutputs[1].VarType;
        for (int i = 0; i < data.VariableOutputs[1].NodeIndices.Count; i++)
        {
            PlayerObjectKnob.Successors.Add(new ConnectionInfo((ClickedKnobType)data.VariableOutputs[1].NodeIndices[i].ConnectionType, data.VariableOutputs[1].NodeIndices[i].Index, nodes[data.VariableOutputs[1].NodeIndices[i].NodeId]));
        }
    }
    /// <summary>Overriding node instructions getter method</summary>
    /// <param name="actor">The actor that is executing the behaviour</param>
    /// <returns>Returns the commands that shall be executed by the actor</returns>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> res = base.GetInstructions(actor);
        // Reset before Evaluate so that an object found on an earlier call is not pushed when no
        // opponent is found now.
        ActorObject = null;
        // Evaluate sets ActorObject as a side effect when it returns true.
        bool check = Evaluate(actor);
        for (int i = 0; i < IsPlayerKnob.Successors.Count; i++)
        {
            (IsPlayerKnob.Successors[i].Node as IVariableInput).SetInput(IsPlayerKnob.Successors[i].Index, check, actor);
        }
        // The object output is pushed only when an actor was found. Otherwise the inputs wired to
        // it keep whatever they held before.
        if(ActorObject != null)
            for (int i = 0; i < PlayerObjectKnob.Successors.Count; i++)
            {
                (PlayerObjectKnob.Successors[i].Node as IVariableInput).SetInput(PlayerObjectKnob.Successors[i].Index, ActorObject, actor);
            }
        // The variable outputs are pushed before either branch is asked for instructions. Only the
        // chosen branch runs, and its successors' lists are appended in successor order, skipping
        // null or empty ones.
        if (check)
        {
            for (int i = 0; i < PlayerFoundKnob.Successors.Count; i++)
            {
                List<EnemyActor.AIInstruction> v = PlayerFoundKnob.Successors[i].Node.GetInstructions(actor);
                if(v != null && v.Count > 0)
                    res.AddRange(v);
            }
        }
        else
        {
            for (int i = 0; i < NoPlayerKnob.Successors.Count; i++)
            {
                List<EnemyActor.AIInstruction> v = NoPlayerKnob.Successors[i].Node.GetInstructions(actor);
                if (v != null && v.Count > 0)
                    res.AddRange(v);
            }
        }
        return res;
    }
    /// <summary>The method that evaluates if the player is standing near the actor</summary>
    /// <param name="act">The actor evaluating the function</param>
    public bool Evaluate(Actor act)
    {
        // The evaluating actor's current waypoint is the origin whose links are searched.
        NavigationMesh2D.Waypoint wp = act.CurrentWaypoint;
        // Any actor whose affiliation value shares a bit with otherSides counts as an opponent.
        // For example, affiliation 1 gives 14 (binary 1110); an actor with affiliation 2 gives 14
        // & 2 = 2 and is checked, while one with affiliation 1 gives 0 and is skipped.
        int otherSides = 15 - (int)act.Affiliation;
        for (int i = 0; i < act.BattleArena.ActorManager.Actors.Count; i++)
        {
            // Dead actors and those flagged NotTargetable are ignored. Actors are checked in
            // ActorManager order, so the first match found is the one stored.
            if ((otherSides & (int)act.BattleArena.ActorManager[i].Affiliation) != 0 && act.BattleArena.ActorManager[i].Alive && !act.BattleArena.ActorManager[i].NotTargetable)
            {
                NavigationMesh2D.Waypoint twp = act.BattleArena.ActorManager[i].CurrentWaypoint;
                // Each link of the origin waypoint is tested against the opponent's current
                // waypoint.
                for (int k = 0; k < wp.Links.Count; k++)
                {
                    // Aerial links do not count as adjacency here, so they are skipped.
                    if (wp.Links[k].Setting.Type == NavigationMesh2D.LinkType.Aerial)
                        continue;
                    // A match stores the opponent's GameObject in ActorObject and stops the search
                    // at once.
                    if (wp.Links[k].Other(wp) == twp)
                    {
                        ActorObject = act.BattleArena.ActorManager[i].gameObject;
                        return true;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>Fix the variable types, as the types are always the same</summary>
    public override void FixVariableTypes()
    {
        // The base fix runs first, then both outputs are forced back to their fixed types,
        // whatever was loaded.
        base.FixVariableTypes();
        IsPlayerKnob.Type = VarTypes.Bool;
        PlayerObjectKnob.Type = VarTypes.GameObject;
    }
    public bool GetBool(int index, EnemyActor actor)
    {
        return false;
    }

    public float GetFloat(int index, EnemyActor actor)
    {
        return 0f;
    }

    public int GetInt(int index, EnemyActor actor)
    {
        return 0;
    }

    public GameObject GetObject(int index, EnemyActor actor)
    {
        return null;
    }

    public string GetString(int index, EnemyActor actor)
    {
        return string.Empty;
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        return Vector2.zero;
    }
}
