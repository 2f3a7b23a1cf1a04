/*
 * Behaviour-tree node that picks a melee target for an enemy actor and routes execution on whether
 * one was found. GetInstructions drives it: EvaluateNode scans the arena's actors and stores the
 * winner in Target, SetVariables pushes that actor's GameObject to every connected variable input,
 * and then only the matching flow branch's successors are asked for instructions. Target is the
 * state shared by evaluation, variable output and branching, and it is overwritten on every run.
 * The editor side hit-tests four knobs, links them to other nodes through AssignNode and
 * RemoveConnection, and saves links by SerializationIndex so DeserializeClass can rebuild them
 * from a node list.
 */
using System.Collections.Generic;
using UnityEngine;

public class SearchForMeleeTargetNode : NodeBase, IFlowInput, IFlowOutput, IVariableOutput
{
    public NodeBase.InputFlowKnob FlowInput;

    /// <summary>
    /// Index 0 in OutputFlow; runs when EvaluateNode leaves a non-null Target.
    /// </summary>
    public NodeBase.OutputFlowKnob TargetFoundBranch;
    /// <summary>
    /// Index 1 in OutputFlow; runs when no actor qualified.
    /// </summary>
    public NodeBase.OutputFlowKnob NotFoundBranch;

    public NodeBase.OutputVariableKnob TargetVariable;

    /// <summary>
    /// Result of the last EvaluateNode call, or null when nothing qualified; read by SetVariables,
    /// GetInstructions and GetObject.
    /// </summary>
    public Actor Target;

    public SearchForMeleeTargetNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D flowTex, Texture2D varTex, int id)
        :base(tree, id)
    {
        NodeName = "Melee target search Node";
        // The rect's position is the node's origin in the canvas, which the knob click checks
        // subtract to get node-local coordinates.
        WindowSize = new Rect(pos, new Vector2(280, 100));
        VarKnobTexture = varTex;
        FlowKnobTexture = flowTex;
        FlowInput = new InputFlowKnob();
        TargetFoundBranch = new OutputFlowKnob();
        NotFoundBranch = new OutputFlowKnob();
        TargetVariable = new OutputVariableKnob();
        // Starts at -1, outside every valid knob index (0 or 1), until a knob click sets it.
        ClickIndex = -1;

        // The single variable output always carries a GameObject; FixVariableTypes restores this
        // after the base pass.
        TargetVariable.Type = VarTypes.GameObject;
    }

    #region Variable Setup

    public Texture2D FlowKnobTexture { get; set; }
    public NodeBase.InputFlowKnob InputFlow { get { return FlowInput; } }

    public Texture2D VarKnobTexture { get; set; }
    /// <summary>
    /// A new array is built on each get, but it holds the same knob objects, so Successors edits
    /// made through it persist; the order must stay found then not-found to match the indices used
    /// elsewhere.
    /// </summary>
    public NodeBase.OutputFlowKnob[] OutputFlow { get { return new NodeBase.OutputFlowKnob[] { TargetFoundBranch, NotFoundBranch }; } }

    public NodeBase.OutputVariableKnob[] VariableOutputs { get { return new NodeBase.OutputVariableKnob[] { TargetVariable }; } }

    #endregion

    #region Inherited Functions

    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Knob areas are stored relative to the node window, so the mouse is shifted by the window
        // origin before testing.
        Vector2 local = mousePos;
        local.x -= WindowSize.x;
        local.y -= WindowSize.y;
        if (FlowInput.InteractArea.Contains(local))
        {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
            return true;
        }
        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 local = mousePos;
        local.x -= WindowSize.x;
        local.y -= WindowSize.y;
        // Checked in a fixed order; the first knob whose area contains the point wins, and the
        // index recorded matches the knob's position in OutputFlow or VariableOutputs.
        if (TargetFoundBranch.InteractArea.Contains(local))
        {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 0;
            return true;
        }
        if (NotFoundBranch.InteractArea.Contains(local))
        {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 1;
            return true;
        }
        if (TargetVariable.InteractArea.Contains(local))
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
            case ClickedKnobType.InputFlow:
                // A flow input accepts only a flow output; any other pairing is ignored.
                if (node.ClickType != ClickedKnobType.OutputFlow)
                {
                    return;
                }
                // A flow input keeps one ancestor, so an existing link is torn down first, which
                // also removes this node from the old ancestor's successor list.
                if (FlowInput.Ancestor.Node != null)
                {
                    ConnectionInfo nill = ConnectionInfo.zero;
                    ConnectionInfo temp = new ConnectionInfo(ClickType, ClickIndex, this);
                    RemoveConnection(temp, (nill));
                }
                FlowInput.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
                // Calls back so the other node records this node in its own successor list; the
                // output cases below only add to this node's list and make no callback.
                node.AssignNode(this);
                break;
            case ClickedKnobType.OutputVariable:
                if (node.ClickType != ClickedKnobType.InputVariable)
                {
                    return;
                }       
                // Only a variable input on the other node is accepted; the stored index is that
                // node's clicked input index.
                VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));          
                break;
            case ClickedKnobType.OutputFlow:
                if (node.ClickType != ClickedKnobType.InputFlow)
                {
                    return;
                }                                                                  
                OutputFlow[ClickIndex].Successors.Add(new ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));                                               
                break;
        }
    }

    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        // Stays zero when nothing matches, so callers receive ConnectionInfo.zero for a no-op
        // removal.
        ConnectionInfo removed = ConnectionInfo.zero;
        switch (info.ConnectionType)
        {
            case ClickedKnobType.InputFlow:
                if (FlowInput.Ancestor.Node == null)
                {
                    return removed;
                }
                // Asks the ancestor to drop this node, passing info as the auxiliary record so the
                // ancestor can match on this node's input index.
                ConnectionInfo cInfo = new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this);
                FlowInput.Ancestor.Node.RemoveConnection(cInfo, info);
                removed = FlowInput.Ancestor;
                FlowInput.Ancestor.Node = null;
                break;
            case ClickedKnobType.OutputFlow:
                // Removes every successor that matches both the node in info and the partner index
                // in auxInfo; removed ends up holding the last match.
                for (int i = 0; i < OutputFlow[info.Index].Successors.Count; i++)
                {
                    if (OutputFlow[info.Index].Successors[i].Node == info.Node)
                    {
                        if (OutputFlow[info.Index].Successors[i].Index == auxInfo.Index)
                        {
                            removed = OutputFlow[info.Index].Successors[i];
                            OutputFlow[info.Index].Successors.RemoveAt(i);
                            // Steps back after RemoveAt so the element shifted into slot i is not
                            // skipped.
                            i--;
                        }
                    }
                }
                break;
            case ClickedKnobType.OutputVariable:
                for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++)
                {
                    if (VariableOutputs[info.Index].Successors[i].Node == info.Node)
                    {
                        if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index)
                        {
                            removed = VariableOutputs[info.Index].Successors[i];
                            VariableOutputs[info.Index].Successors.RemoveAt(i);
                            i--;
                        }
                    }
                }
                break;
        }
        return (removed);
    }

    /// <summary>
    /// Knob areas are node-local, so they are converted to canvas space; knob types this node lacks
    /// fall back to the base implementation.
    /// </summary>
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow)
        {
            return (TransformToGlobal(FlowInput.InteractArea));
        }
        if (type == ClickedKnobType.OutputFlow)
        {
            return (TransformToGlobal(OutputFlow[ind].InteractArea));
        }
        if (type == ClickedKnobType.OutputVariable)
        {
            return (TransformToGlobal(VariableOutputs[ind].InteractArea));
        }
        return (base.GetHandleRect(type, ind));
    }

    public override VarTypes InputType(ConnectionInfo info)
    {
        // Only index 0 exists here, and its type is always GameObject.
        return VariableOutputs[info.Index].Type;
    }

    public override void DisconnectAll()
    {
        if (FlowInput.Ancestor.Node != null)
        {
            ConnectionInfo done = ConnectionInfo.zero;
            // The InputFlow case uses this node's own ancestor and never reads the node field, so
            // null is enough here.
            ConnectionInfo temp = new ConnectionInfo(ClickedKnobType.InputFlow, 0, null);
            RemoveConnection(temp, (done));
        }
        // Two flow outputs, found and not-found.
        for (int i = 0; i < 2; i++)
        {
            if (OutputFlow[i].Successors.Count > 0)
            {
                // Iterates over a copy because a successor's removal can call back into this node
                // and shrink Successors, as this class's own InputFlow case does.
                List<ConnectionInfo> succs = new List<ConnectionInfo>(OutputFlow[i].Successors);
                for (int j = 0; j < succs.Count; j++)
                {
                    ConnectionInfo succ = succs[j];
                    ConnectionInfo cInfo = new ConnectionInfo(ClickedKnobType.InputFlow, succ.Index, null);
                    succ.Node.RemoveConnection(cInfo, ConnectionInfo.zero);
                }
            }
        }
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            if (VariableOutputs[i].Successors.Count > 0)
            {
                List<ConnectionInfo> succs = new List<ConnectionInfo>(VariableOutputs[i].Successors);
                for (int j = 0; j < succs.Count; j++)
                {
                    ConnectionInfo succ = succs[j];
                    ConnectionInfo cInfo = new ConnectionInfo(ClickedKnobType.InputVariable, succ.Index, null);
                    succ.Node.RemoveConnection(cInfo, ConnectionInfo.zero);
                }
            }
        }
    }
       
    #endregion

    #region Serialization

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized Result = base.SerializeNode();
        // Flow knobs carry no value, so they are saved as Void; only the area and the link are
        // kept.
        Result.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        if (FlowInput.Ancestor.Node != null)
        {
            // Links are saved as the partner's SerializationIndex, so every node's index must be
            // assigned before any node is serialized.
            Result.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, 
                FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        }
        Result.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[2];
        for (int i = 0; i < 2; i++)
        {
            Result.FlowOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(OutputFlow[i].InteractArea, VarTypes.Void);
            for (int j = 0; j < OutputFlow[i].Successors.Count; j++)
            {
                Result.FlowOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(OutputFlow[i].Successors[j].Node.SerializationIndex,
                    OutputFlow[i].Successors[j].ConnectionType, OutputFlow[i].Successors[j].Index));
            }
        }
        Result.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            Result.VariableOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(VariableOutputs[i].InteractArea, VariableOutputs[i].Type);
            for (int j = 0; j < VariableOutputs[i].Successors.Count; j++)
            {
                Result.VariableOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VariableOutputs[i].Successors[j].Node.SerializationIndex,
                    VariableOutputs[i].Successors[j].ConnectionType, VariableOutputs[i].Successors[j].Index));
            }
        }
        // Tags the record with this node's NodeType value so it identifies which node class
        // produced it.
        Result.ClassType = (int)BehaviourTreeScriptableObject.NodeType.SearchForMeleeTargetNode;
        return (Result);
    }

    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, System.Collections.Generic.List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        // Restores knob areas and links from the record; NodeId indexes straight into nodes, so
        // the list must be ordered as SerializationIndex was when saving.
        FlowInput.InteractArea = data.FlowInput.InteractArea;

        if (data.FlowInput.NodeIndices.Count > 0)
        {
            // Only the first saved link is used, since a flow input holds one ancestor.
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
        }
        for (int i = 0; i < 2; i++)
        {
            OutputFlow[i].InteractArea = data.FlowOutputs[i].InteractArea;
            for (int j = 0; j < data.FlowOutputs[i].NodeIndices.Count; j++)
            {
                // Links are appended, so this expects freshly constructed knobs with empty
                // successor lists.
                OutputFlow[i].Successors.Add(new ConnectionInfo(data.FlowOutputs[i].NodeIndices[j].ConnectionType, data.FlowOutputs[i].NodeIndices[j].Index,
                    nodes[data.FlowOutputs[i].NodeIndices[j].NodeId]));
            }
        }
        for (int i = 0; i < data.VariableOutputs.Length; i++)
        {
            VariableOutputs[i].InteractArea = data.VariableOutputs[i].InteractArea;
            for (int j = 0; j < data.VariableOutputs[i].NodeIndices.Count; j++)
            {
                VariableOutputs[i].Successors.Add(new ConnectionInfo(data.VariableOutputs[i].NodeIndices[j].ConnectionType, data.VariableOutputs[i].NodeIndices[j].Index,
                    nodes[data.VariableOutputs[i].NodeIndices[j].NodeId]));
            }
        }
    }

    #endregion

    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> Instr = base.GetInstructions(actor);

        // Order matters: the target is chosen first, then published to variable nodes, so
        // successors that read those variables see the new value before the branch runs.
        EvaluateNode(actor);

        SetVariables(actor);

        if (Target != null)
        {
            for (int i = 0; i < TargetFoundBranch.Successors.Count; i++)
            {
                var inst2 = TargetFoundBranch.Successors[i].Node.GetInstructions(actor);
                // Successors that return null or an empty list add nothing.
                if (inst2 != null && inst2.Count > 0)
                {
                    Instr.AddRange(inst2);
                }
            }
        }
        else
        {
            for (int i = 0; i < NotFoundBranch.Successors.Count; i++)
            {
                var inst2 = NotFoundBranch.Successors[i].Node.GetInstructions(actor);
                if (inst2 != null && inst2.Count > 0)
                {
                    Instr.AddRange(inst2);
                }
            }
        }


        return Instr;
    }   

    public override void FixVariableTypes()
    {
        base.FixVariableTypes();
        // Re-applies the GameObject type after the base pass in case that pass changed it.
        TargetVariable.Type = VarTypes.GameObject;
    }

    #region Decision Handling

    //In order for a character to be considered, they must be of a hostile affiliation, must be alive,
    //must be targetable, and a waypoint linked to their waypoint must be reachable by a valid path.

    //First only characters within their attention range are considered; among them the one with the shortest path wins.
    //If none qualifies, every eligible character is considered and the shortest path wins.
    /// <summary>
    /// Evaluates validity against all actors, and sets the current target. Overwrites the previous target.
    /// </summary>
    public void EvaluateNode(EnemyActor actor)
    {

        // Mask of affiliations treated as hostile; an actor is skipped when its affiliation shares
        // no bit with it. Example: own affiliation 1 gives 14, so another actor with 1 yields 1 &
        // 14 = 0 and is skipped, while one with 2 yields 2 and is kept.
        int Aff = 15 - (int)actor.Affiliation;

        //Step 1. Find the shortest path qualifying target. This is our default target. First we do a very quick check using distances
        Target = null;
        // Path length to beat; a path of 100 or more waypoints never wins.
        int MinModifier = 100;
        // Distance cap for the first pass; it drops to the winner's distance, so later actors are
        // path-tested only if strictly closer than the current pick.
        float BestDist = 200;

        for (int i = 0; i < actor.BattleArena.ActorManager.Actors.Count; i++)
        {
            Actor other = actor.BattleArena.ActorManager[i];
            if ((((int)other.Affiliation & Aff) == 0) || !other.Alive || other.NotTargetable)
            {
                continue; //Ignore if ally, dead, or untargettable
            }
            float Distance = (actor.transform.position - other.transform.position).magnitude;
            // First pass only: actors farther away than their own DrawsAttention value are left
            // for the fallback pass.
            if (other.DrawsAttention < Distance)
            {
                continue;
            }
            // A closer actor still wins only if one of its neighbouring waypoints has a shorter
            // path than the best so far. Example: after a win at distance 10 with path 6, an actor
            // at distance 8 with path 7 is tested but not chosen.
            if (Distance < BestDist)
            { 
                //If the character is closer than the current closest character, do our path testing
                for (int j = 0; j < other.CurrentWaypoint.Links.Count; j++)
                {
                    // Only links of type Normal are tried as approach waypoints next to the target.
                    if (other.CurrentWaypoint.Links[j].Setting.Type != NavigationMesh2D.LinkType.Normal)
                    {
                        continue;
                    }

                    // Tests the link's other waypoint relative to the target's current waypoint; 0
                    // means no usable path.
                    int CurModifer = TestWaypointAvailability(other.CurrentWaypoint.Links[j].Other(other.CurrentWaypoint), actor);
                    if (CurModifer == 0)
                    {
                        continue;
                    }
                    if (CurModifer < MinModifier) //If the best waypoint has a shorter path to the character's waypoint...
                    {
                        Target = other;
                        BestDist = Distance;
                        MinModifier = CurModifer; //Save the distance and the pathlength
                    }
                }
            }
        }
        if (Target != null)
        {
            // Target and MinModifier change only together, so reaching the fallback means
            // MinModifier is still 100.
            return; //We found the best path doesn't need to search farther
        }
        // Fallback pass: same hostility, alive and targetable filter, but no distance or attention
        // limit, so only the shortest path decides.
        for (int i = 0; i < actor.BattleArena.ActorManager.Actors.Count; i++)
        {
            Actor other = actor.BattleArena.ActorManager[i];
            if ((((int)other.Affiliation & Aff) == 0) || !other.Alive || other.NotTargetable)
            {
                continue; //Ignore if ally, dead, or untargettable
            }

            for (int j = 0; j < other.CurrentWaypoint.Links.Count; j++)
            {
                if (other.CurrentWaypoint.Links[j].Setting.Type != NavigationMesh2D.LinkType.Normal)
                {
                    continue;
                }

                int CurModifer = TestWaypointAvailability(other.CurrentWaypoint.Links[j].Other(other.CurrentWaypoint), actor);
                if (CurModifer == 0)
                {
                    continue;
                }
                if (CurModifer < MinModifier) //If the best waypoint has a shorter path to the character's waypoint...
                {
                    Target = other;
                    MinModifier = CurModifer; //Save the pathlength
                }
            }
        }
    }

    /// <summary>
    /// Performs the path searching to check if the waypoint is valid for path determination.
    /// If so, return the length of the path.
    /// </summary>
    public int TestWaypointAvailability(NavigationMesh2D.Waypoint way, EnemyActor act)
    {
        // Plans from the actor's current waypoint to the candidate's position, passing the arena's
        // taken and blocking waypoints for this actor and restricting the search to Regular
        // waypoints.
        List<NavigationMesh2D.Waypoint> Pth = act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, way.Position, act.Motion,
            act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act), NavigationMesh2D.WaypointType.Regular);
        // A path that exists but does not end at the requested waypoint counts as unreachable.
        if (Pth == null || Pth[Pth.Count - 1] != way)
        {
            return 0;
        }
        // Returns the waypoint count as the path length; a 4-waypoint path returns 4, which beats
        // any earlier pick of 5 or more.
        return Pth.Count;
    }

    #endregion

    /// <summary>
    /// Set the global variable nodes to the current target.
    /// </summary>
    public void SetVariables(EnemyActor act)
    {
        // Runs once, over the single variable output.
        for (int i = 0; i < 1; i++)
        {
            // Each linked input receives the target's GameObject, or null when no target was
            // found, at that input's own index.
            for (int j = 0; j < VariableOutputs[i].Successors.Count; j++)
            {
                (VariableOutputs[i].Successors[j].Node as IVariableInput).SetInput(VariableOutputs[i].Successors[j].Index, 
                    Target == null ? null : Target.gameObject, act);
            }
        }
    }

    /// <summary>
    /// The only output (index 0) is the target chosen by the last evaluation.
    /// </summary>
    public GameObject GetObject(int index, EnemyActor actor)
    {
        // The index is ignored because there is only one output.
        return Target == null ? null : Target.gameObject;
    }

    public bool GetBool(int index, EnemyActor actor)
    {
        // The getters for other value types return defaults, since this node outputs only a
        // GameObject.
        return false;
    }

    public int GetInt(int index, EnemyActor actor)
    {
        return 0;
    }

    public float GetFloat(int index, EnemyActor actor)
    {
        return 0f;
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        return Vector2.zero;
    }

    public string GetString(int index, EnemyActor actor)
    {
        return null;
    }
}
