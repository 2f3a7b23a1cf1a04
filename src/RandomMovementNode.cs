/*
 * Defines a behaviour-tree editor node that picks a random waypoint the enemy can reach within an
 * AP budget, then passes that waypoint's name and AP cost to linked nodes. It has one flow input,
 * one flow output, one integer input and two outputs: a string at index 0 and an integer at index
 * 1. Editor clicks set ClickType and ClickIndex, and AssignNode and RemoveConnection read them to
 * link or unlink knobs on both nodes. SerializeNode and DeserializeClass save and rebuild those
 * links by node index. GetInstructions runs the search, pushes the results through ForceValues and
 * then appends each successor's instructions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Every IVariableOutput getter and IVariableInput setter below throws, so this node's results
/// reach other nodes only when ForceValues pushes them.
/// </summary>
public class RandomMovementNode : NodeBase, IVariableOutput, IFlowInput, IFlowOutput, IVariableInput
{
    /// <summary> The outputs of a variable type. </summary>
    public OutputVariableKnob[] variableOutputs;
    /// <summary> The outputs of a flow type. </summary>
    public OutputFlowKnob[] outputFlow;
    /// <summary> The inputs of a variable type. </summary>
    public InputVariableKnob[] variableInputs;
    /// <summary> The input of a flow type. </summary>
    public InputFlowKnob FlowInput; 
    /// <summary> The output of a flow type. </summary>
    public OutputFlowKnob FlowOutput; 
    /// <summary> The input of the maximum AP to use. </summary>
    public InputVariableKnob MaxAPToUse; 
    /// <summary> The output of a variable type. </summary>
    public OutputVariableKnob TargetWaypointName; 
    /// <summary>
    /// Integer output at index 1 that carries the AP cost of the chosen waypoint.
    /// </summary>
    public OutputVariableKnob TargetAPOutput;

    /// <summary>
    /// Holds the last search result and is empty before a waypoint is chosen; ForceValues sends it
    /// out.
    /// </summary>
    public string ResultWaypointName;
    /// <summary>
    /// Set to 99 at the start of each search and replaced by the rounded-up cost once a waypoint is
    /// chosen.
    /// </summary>
    public int APNeeded;

    /// <summary>
    /// Only the single knobs are created here; the getters below build their arrays later around
    /// these same instances.
    /// </summary>
    public RandomMovementNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
    {
        NodeName = "Mite Jump Solver";
        WindowSize = new Rect(pos, new Vector2(230, 110));
        FlowKnobTexture = flowTex;
        VarKnobTexture = varTex;

        FlowInput = new InputFlowKnob();
        FlowOutput = new OutputFlowKnob();
        MaxAPToUse = new InputVariableKnob();
        TargetWaypointName = new OutputVariableKnob();
        TargetAPOutput = new OutputVariableKnob();

        // An index of -1 and a type of None mean that no knob is selected yet.
        ClickIndex = -1;
        ClickType = ClickedKnobType.None;

        MaxAPToUse.Type = VarTypes.Int;
        TargetWaypointName.Type = VarTypes.String;
        TargetAPOutput.Type = VarTypes.Int;


    }

    public Texture2D VarKnobTexture { get; set; }

    public Texture2D FlowKnobTexture { get; set; }

    /// <summary>
    /// Built once, on first use. Its order fixes the output indices: 0 is the waypoint name and 1
    /// is the AP cost, matching CheckOutputKnobClick and the serialized data.
    /// </summary>
    public OutputVariableKnob[] VariableOutputs
    {
        get
        {
            if (variableOutputs == null)
            {
                variableOutputs = new OutputVariableKnob[]
                {
                    TargetWaypointName,TargetAPOutput
                };
            }
            return variableOutputs;
        }
    }

    public InputFlowKnob InputFlow
    {
        get { return FlowInput; }
    }

    public OutputFlowKnob[] OutputFlow
    {
        get
        {
            if (outputFlow==null)
            {
                outputFlow = new OutputFlowKnob[] {
                    FlowOutput
                };
            }
            return outputFlow;
        }
    }

    public InputVariableKnob[] VariableInputs
    {
        get
        {
            if (variableInputs == null)
            {
                variableInputs = new InputVariableKnob[]
                    {
                        MaxAPToUse
                    };
            }
            return variableInputs;
        }
    }
    /// <summary>
    /// Knob areas are relative to the window, so the mouse is first moved into window space; for
    /// example, a mouse at (150,80) over a window at (100,50) is tested as (50,30). The flow input
    /// is checked first, so it wins where the two areas overlap.
    /// </summary>
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        Vector2 mp = mousePos;
        mp.x -= WindowSize.x;
        mp.y -= WindowSize.y;
        if (FlowInput.InteractArea.Contains(mp))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.InputFlow;
            return true;
        }
        if (MaxAPToUse.InteractArea.Contains(mp))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.InputVariable;
            return true;
        }
        return false;
    }
    /// <summary>
    /// The AP output reports index 1, which matches its place in VariableOutputs, so later lookups
    /// by ClickIndex reach the right knob.
    /// </summary>
    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 mp = mousePos;
        mp.x -= WindowSize.x;
        mp.y -= WindowSize.y;

        if (FlowOutput.InteractArea.Contains(mp))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.OutputFlow;
            return true;
        }
        if (TargetWaypointName.InteractArea.Contains(mp))
        {
            ClickIndex = 0;
            ClickType = ClickedKnobType.OutputVariable;
            return true;
        }
        if (TargetAPOutput.InteractArea.Contains(mp))
        {
            ClickIndex = 1;
            ClickType = ClickedKnobType.OutputVariable;
            return true;
        }
        return false;

    }

    /// <summary>
    /// Runs on the input side first, where it checks the pairing, drops any old ancestor and stores
    /// the new one, then calls node.AssignNode(this) so the output side adds this node as a
    /// successor. The output branches only append, so an input holds one link and an output can
    /// hold many.
    /// </summary>
    public override void AssignNode(NodeBase node)
    {
        switch (ClickType)
        {
            case ClickedKnobType.InputFlow:
                if (node.ClickType != ClickedKnobType.OutputFlow)
                {
                    return;
                }
                if (FlowInput.Ancestor.Node!=null)
                {
                    // Before relinking, the old ancestor is told to drop its successor entry that
                    // points to this node.
                    RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, null), ConnectionInfo.zero);
                }
                FlowInput.Ancestor = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                node.AssignNode(this);
                break;
            case ClickedKnobType.InputVariable:
                if (node.ClickType != ClickedKnobType.OutputVariable)
                {
                    return;
                }
                // Asks the other node for the type of its clicked output; only an integer source
                // is accepted.
                ConnectionInfo ci = new ConnectionInfo(ClickedKnobType.OutputVariable, node.ClickIndex, node);
                VarTypes nType = node.InputType(ci);
                if (nType != VarTypes.Int)
                {
                    return;
                }
                if (MaxAPToUse.Ancestor.Node != null)
                {
                    RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, null), ConnectionInfo.zero);
                }
                MaxAPToUse.Ancestor = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                MaxAPToUse.Type = VarTypes.Int;
                node.AssignNode(this);
                break;
            case ClickedKnobType.OutputFlow:
                if (node.ClickType != ClickedKnobType.InputFlow)
                {
                    return;
                }
                // The linked input node calls this from its own AssignNode, and its ClickType and
                // ClickIndex name the input knob it is using.
                OutputFlow[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
                break;
            case ClickedKnobType.OutputVariable:
                if (node.ClickType != ClickedKnobType.InputVariable)
                {
                    return;
                }
                VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
                break;
        }

    }

    /// <summary>
    /// For an input, the ancestor is told to remove its matching successor, with info passed on as
    /// the second argument so that index matching works on the other side; the old link is
    /// returned, or ConnectionInfo.zero if there was none. For an output, every successor entry
    /// with the same node and the same index as auxInfo is removed.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo ret = ConnectionInfo.zero;
        switch (info.ConnectionType)
        {
            case ClickedKnobType.InputFlow:
                if (FlowInput.Ancestor.Node==null)
                {
                    return ret;
                }
                FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
                ret = FlowInput.Ancestor;
                FlowInput.Ancestor.Node = null;
                break;
            case ClickedKnobType.InputVariable:
                if (MaxAPToUse.Ancestor.Node == null)
                {
                    return ret;
                }
                MaxAPToUse.Ancestor.Node.RemoveConnection(new ConnectionInfo(MaxAPToUse.Ancestor.ConnectionType, MaxAPToUse.Ancestor.Index, this), info);
                ret = MaxAPToUse.Ancestor;
                MaxAPToUse.Ancestor.Node = null;
                // Cleared to Void while unlinked; FixVariableTypes sets it back to Int.
                MaxAPToUse.Type = VarTypes.Void;
                break;
            case ClickedKnobType.OutputFlow:
                for (int i = 0; i < OutputFlow[info.Index].Successors.Count; i++)
                {
                    if (OutputFlow[info.Index].Successors[i].Node==info.Node)
                    {
                        if (OutputFlow[info.Index].Successors[i].Index == auxInfo.Index)
                        {
                            ret = OutputFlow[info.Index].Successors[i];
                            OutputFlow[info.Index].Successors.RemoveAt(i);
                            // Steps back so the entry that moved into slot i after RemoveAt is
                            // still checked.
                            i--;
                        }
                    }
                }
                break;
            case ClickedKnobType.OutputVariable:
                for (int j = 0; j < VariableOutputs[info.Index].Successors.Count; j++)
                {
                    if (VariableOutputs[info.Index].Successors[j].Node == info.Node)
                    {
                        if (VariableOutputs[info.Index].Successors[j].Index == auxInfo.Index)
                        {
                            ret = VariableOutputs[info.Index].Successors[j];
                            VariableOutputs[info.Index].Successors.RemoveAt(j);
                            j--;
                        }
                    }
                }
                break;

        }
        return ret;
    }

    /// <summary>
    /// Turns a knob's window-local area into global coordinates so links can be drawn to it;
    /// unknown types fall through to the base class.
    /// </summary>
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type==ClickedKnobType.InputFlow)
        {
            return TransformToGlobal(FlowInput.InteractArea);
        }
        if (type==ClickedKnobType.InputVariable)
        {
            return TransformToGlobal(VariableInputs[ind].InteractArea);
        }
        if (type == ClickedKnobType.OutputFlow)
        {
            return TransformToGlobal(OutputFlow[ind].InteractArea);
        }
        if (type == ClickedKnobType.OutputVariable)
        {
            return TransformToGlobal(VariableOutputs[ind].InteractArea);
        }
        return base.GetHandleRect(type, ind);
    }

    /// <summary>
    /// Other nodes call this, as AssignNode does, to learn an output's type: index 0 gives String
    /// and index 1 gives Int.
    /// </summary>
    public override VarTypes InputType(ConnectionInfo info)
    {
        return VariableOutputs[info.Index].Type;
    }

    /// <summary>
    /// Inputs are unlinked through this node's own RemoveConnection, which also updates the
    /// ancestor.
    /// </summary>
    public override void DisconnectAll()
    {
        if (FlowInput.Ancestor.Node!=null)
        {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);
        }
        if (MaxAPToUse.Ancestor.Node != null)
        {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), ConnectionInfo.zero);
        }
        for (int i = 0; i < OutputFlow.Length; i++)
        {
            if (OutputFlow[i].Successors.Count>0)
            {
                // Copied because each successor's input-side RemoveConnection calls back into this
                // node and removes entries from the live list while the loop runs.
                List<ConnectionInfo> succ = new List<ConnectionInfo>(OutputFlow[i].Successors);
                for (int j = 0; j < succ.Count; j++)
                {
                    ConnectionInfo inf = succ[j];
                    inf.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, inf.Index, null),ConnectionInfo.zero);
                }
            }
        }
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            if (VariableOutputs[i].Successors.Count > 0)
            {
                List<ConnectionInfo> succ = new List<ConnectionInfo>(VariableOutputs[i].Successors);
                for (int j = 0; j < succ.Count; j++)
                {
                    ConnectionInfo inf = succ[j];
                    inf.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, inf.Index, null), ConnectionInfo.zero);
                }
            }
        }

    }

    /// <summary>
    /// Each link is stored as the peer node's SerializationIndex plus the knob type and index;
    /// inputs store at most one entry.
    /// </summary>
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized ret = base.SerializeNode();
        ret.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        if (FlowInput.Ancestor.Node != null)
        {
            ret.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex,
                FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        }
        ret.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        ret.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(MaxAPToUse.InteractArea, MaxAPToUse.Type);
        if (MaxAPToUse.Ancestor.Node != null)
        {
            ret.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(MaxAPToUse.Ancestor.Node.SerializationIndex,
                MaxAPToUse.Ancestor.ConnectionType, MaxAPToUse.Ancestor.Index));
        }
        ret.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[OutputFlow.Length];
        for (int i = 0; i < OutputFlow.Length; i++)
        {
            ret.FlowOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(OutputFlow[i].InteractArea, VarTypes.Void);
            for (int j = 0; j < OutputFlow[i].Successors.Count; j++)
            {
                ret.FlowOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(OutputFlow[i].Successors[j].Node.SerializationIndex,
                    OutputFlow[i].Successors[j].ConnectionType, OutputFlow[i].Successors[j].Index));
            }
        }
        ret.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            OutputVariableKnob ovk = VariableOutputs[i];
            ret.VariableOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(ovk.InteractArea, ovk.Type);
            for (int j = 0; j < ovk.Successors.Count; j++)
            {
                ret.VariableOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(ovk.Successors[j].Node.SerializationIndex,
                    ovk.Successors[j].ConnectionType, ovk.Successors[j].Index));
            }
        }
        ret.ClassType = 28;
        return ret;

    }

    /// <summary>
    /// Links are restored by looking up NodeId in nodes, so that list must already contain every
    /// node in the tree. Only the first stored entry of each input is used.
    /// </summary>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count>0)
        {
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }
        MaxAPToUse.InteractArea = data.VariableInputs[0].InteractArea;
        MaxAPToUse.Type = data.VariableInputs[0].VarType;
        if (data.VariableInputs[0].NodeIndices.Count > 0)
        {
            MaxAPToUse.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            MaxAPToUse.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
            MaxAPToUse.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
        }
        for (int i = 0; i < data.FlowOutputs.Length; i++)
        {
            OutputFlow[i].InteractArea = data.FlowOutputs[0].InteractArea;
            for (int j = 0; j < data.FlowOutputs[0].NodeIndices.Count; j++)
            {
                OutputFlow[i].Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[j].ConnectionType,
                    data.FlowOutputs[0].NodeIndices[j].Index, nodes[data.FlowOutputs[0].NodeIndices[j].NodeId]));
            }
        }
        for (int i = 0; i < data.VariableOutputs.Length; i++)
        {
            OutputVariableKnob ovk = VariableOutputs[i];
            ovk.InteractArea = data.VariableOutputs[i].InteractArea;
            for (int j = 0; j < data.VariableOutputs[i].NodeIndices.Count; j++)
            {
                ovk.Successors.Add(new ConnectionInfo(data.VariableOutputs[i].NodeIndices[j].ConnectionType,
                    data.VariableOutputs[i].NodeIndices[j].Index, nodes[data.VariableOutputs[i].NodeIndices[j].NodeId]));
            }
        }
    }

    /// <summary>
    /// The order matters: the search and ForceValues run before the successors are asked for their
    /// instructions, so the successors see this run's values.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> ret = base.GetInstructions(actor);///En la primera posicion añado el comportamiento inicial

        GetRandomWaypointInWalkRange(actor);//Genero un punto aleatorio a donde caminar

        ForceValues(actor);//Inyecto los resultados obtenidos

        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            ret.AddRange(FlowOutput.Successors[i].Node.GetInstructions(actor));
        }

        return ret;

    }

    /// <summary>
    /// Reads the budget from the node linked to MaxAPToUse; with no link, the cast gives null and
    /// the call throws.
    /// </summary>
    public void GetRandomWaypointInWalkRange(EnemyActor act)
    {
        int maxAP = (MaxAPToUse.Ancestor.Node as IVariableOutput).GetInt(MaxAPToUse.Ancestor.Index, act);
        // The range is counted in link steps; for example, 3 AP at MoveSpeed 2 gives a range of 6.
        int distance = maxAP * act.MoveSpeed;

        ResultWaypointName = string.Empty;
        APNeeded = 99;

        // nws is the queue of open paths, awp holds the waypoints already visited, and resultados
        // collects the end of every path taken off the queue.
        List<NavigationWay> nws = new List<NavigationWay>();
        List<NavigationMesh2D.Waypoint> awp = new List<NavigationMesh2D.Waypoint>();
        List<NavigationNode> resultados = new List<NavigationNode>();
        // The search starts from the actor's own waypoint as a path of length 0.
        awp.Add(act.CurrentWaypoint);
        nws.Add(new NavigationWay(act.CurrentWaypoint));
        // Breadth-first search: the oldest path is taken from the front of the list. A waypoint is
        // marked visited only when popped, so it can be collected more than once, making the pick
        // uneven.
        while (nws.Count>0)
        {
            NavigationWay nw = nws[0];
            nws.Remove(nw);
            // The start path is always taken first, so resultados is never empty when the loop
            // ends, and the start itself can be chosen.
            resultados.Add(nw.LastWay);
            NavigationMesh2D.Waypoint lastWp = nw.LastWay.way;
            awp.Add(lastWp);
            // Dist counts the steps from the start, so paths stop growing once they reach the
            // range.
            if (nw.LastWay.Dist<distance)
            {
                for (int i = 0; i < lastWp.Links.Count; i++)
                {
                    // Other gives the far end of the link, and sentido records whether the link is
                    // crossed from its FirstPoint, because CanUseLink is asked about that
                    // direction.
                    NavigationMesh2D.Waypoint wp = lastWp.Links[i].Other(lastWp);
                    bool sentido = lastWp.Links[i].FirstPoint == lastWp;
                    if (awp.Contains(wp) || !act.Motion.CanUseLink(lastWp.Links[i], sentido))
                    {
                        continue;
                    }

                    // Each extension copies the whole road, so different branches never share a
                    // list.
                    NavigationWay test = new NavigationWay(nw, wp);
                    nws.Add(test);
                }
            }
        }
        if (resultados.Count>0)
        {
            // The integer Random.Range excludes its upper bound, so the index lies between 0 and
            // Count-1 and every entry has the same chance.
            int index = UnityEngine.Random.Range(0, resultados.Count);
            NavigationNode elegido = resultados[index];
            ResultWaypointName = elegido.way.Name;
            // Rounded up so a partial step still costs a full point, e.g. Dist 5 at MoveSpeed 2
            // gives 3 AP; staying on the start costs nothing.
            APNeeded = Mathf.CeilToInt((float)elegido.Dist/(float)act.MoveSpeed);
        }
    }

    /// <summary>
    /// Pushes the results into each linked input, using the index that the successor stored for its
    /// own knob: the string overload for the name and the int overload for the AP cost.
    /// </summary>
    public void ForceValues(EnemyActor act)
    {
        for (int i = 0; i < TargetWaypointName.Successors.Count; i++)
        {
            (TargetWaypointName.Successors[i].Node as IVariableInput).SetInput(TargetWaypointName.Successors[i].Index, ResultWaypointName, act);
        }
        for (int i = 0; i < TargetAPOutput.Successors.Count; i++)
        {
            (TargetAPOutput.Successors[i].Node as IVariableInput).SetInput(TargetAPOutput.Successors[i].Index, APNeeded, act);
        }
    }

    /// <summary>
    /// Restores the fixed knob types, which also undoes the Void set by RemoveConnection.
    /// </summary>
    public override void FixVariableTypes()
    {
        base.FixVariableTypes();
        MaxAPToUse.Type = VarTypes.Int;
        TargetWaypointName.Type = VarTypes.String;
        TargetAPOutput.Type = VarTypes.Int;
    }

    /// <summary>
    /// One waypoint on a search path, with Dist being the steps from the path's start to it.
    /// </summary>
    public class NavigationNode
    {
        public NavigationMesh2D.Waypoint way;
        public int Dist;
        public NavigationNode(NavigationMesh2D.Waypoint w, int d)
        {
            way = w;
            Dist = d;
        }

    }
    /// <summary>
    /// Holds a path as the list of nodes from the start to its current end.
    /// </summary>
    public class NavigationWay
    {
        public List<NavigationNode> Road;
        public NavigationWay (NavigationMesh2D.Waypoint way)
        {
            Road = new List<NavigationNode>();
            Road.Add(new NavigationNode(way, 0));
        }
        public NavigationWay(NavigationWay node, NavigationMesh2D.Waypoint way)
        {
            Road = new List<NavigationNode>();
            Road.AddRange(node.Road);
            // After the copy, Road.Count equals the number of steps to the new waypoint; for
            // example, extending a start-only road of 1 node gives Dist 1.
            Road.Add(new NavigationNode(way, Road.Count));
        }

        /// <summary>
        /// Returns null only for a missing or empty road, and both constructors add at least one
        /// node.
        /// </summary>
        public NavigationNode LastWay
        {
            get
            {
                if (Road!=null && Road.Count>0)
                {
                    return Road[Road.Count-1];
                }
                return null;
            }
        }
    }

    /// <summary>
    /// This node accepts no pushed values, and every SetInput overload throws
    /// NotSupportedException.
    /// </summary>
    public void SetInput(int ind, bool inp, EnemyActor act)
    {
        throw new System.NotSupportedException();
    }

    public void SetInput(int ind, int inp, EnemyActor act)
    {
        throw new System.NotSupportedException();
    }

    public void SetInput(int ind, float inp, EnemyActor act)
    {
        throw new System.NotSupportedException();
    }

    public void SetInput(int ind, Vector2 inp, EnemyActor act)
    {
        throw new System.NotSupportedException();
    }

    public void SetInput(int ind, string inp, EnemyActor act)
    {
        throw new System.NotSupportedException();
    }

    public void SetInput(int ind, GameObject inp, EnemyActor act)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Every getter throws, so a node that tries to pull a value from this one fails; its values
    /// are delivered only by ForceValues.
    /// </summary>
    public bool GetBool(int index, EnemyActor actor)
    {
        throw new System.NotSupportedException();
    }

    public float GetFloat(int index, EnemyActor actor)
    {
        throw new System.NotSupportedException();
    }

    public int GetInt(int index, EnemyActor actor)
    {
        throw new System.NotSupportedException();
    }

    public GameObject GetObject(int index, EnemyActor actor)
    {
        throw new System.NotSupportedException();
    }

    public string GetString(int index, EnemyActor actor)
    {
        throw new System.NotSupportedException();
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        throw new System.NotSupportedException();
    }
}
