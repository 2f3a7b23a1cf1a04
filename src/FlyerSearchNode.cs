/*
 * Searches the navigation mesh outward from an enemy's current waypoint for a spot from which it
 * can shoot a target, and passes the chosen waypoint name and action-point cost to linked nodes;
 * in the editor it is a behaviour-tree node with typed knobs. Click tests record the hit knob in
 * ClickType and ClickIndex. AssignNode reads these to link two nodes, while RemoveConnection and
 * DisconnectAll keep both ends of each link in step. SerializeNode stores links as serialization
 * indices for DeserializeClass to resolve. At run time GetInstructions reads both inputs, runs
 * Evaluate, pushes the results via ForceValues, then appends the successors' instructions.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Knob order matters throughout. Variable input 0 is the target GameObject and input 1 is the max
/// AP int. Variable output 0 is the waypoint name string and output 1 is the AP int. ClickIndex,
/// the serialized arrays and the Ancestor and Successor indices all use these positions.
/// </summary>
public class FlyerSearchNode : NodeBase, IFlowInput, IFlowOutput, IVariableInput, IVariableOutput
{
    public FlyerSearchNode( BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex , int id )
        : base( tree, id )
    {
        NodeName = "Flyer Search Node";
        // The window rect is in editor canvas space; its x and y are later subtracted from mouse
        // positions to get knob-local coordinates.
        WindowSize = new Rect( pos, new Vector2( 230, 150 ) );
        FlowKnobTexture = flowTex;
        VarKnobTexture = varTex;

        // The lazy arrays further down only reference these knob instances, so replacing one of
        // these fields after the first array access would leave that array pointing at the old
        // knob.
        FlowInput = new InputFlowKnob();
        FlowOutput = new OutputFlowKnob();
        VarTargetInput = new InputVariableKnob();
        VarMaxAPInput = new InputVariableKnob();
        VarWaypointOutput = new OutputVariableKnob(); 
        VarAPOutput = new OutputVariableKnob();

        // -1 together with None means no knob has been clicked yet; the Check*KnobClick methods
        // overwrite both on a hit.
        ClickIndex = -1;
        ClickType = ClickedKnobType.None;

        // Declare variables needed via editor and predefined types //
        VarTargetInput.Type = VarTypes.GameObject;
        VarMaxAPInput.Type = VarTypes.Int;
        VarWaypointOutput.Type = VarTypes.String;
        VarAPOutput.Type = VarTypes.Int;
    }


    #region Input
    public Texture2D FlowKnobTexture { get; set; }
    public Texture2D VarKnobTexture { get; set; }

    /// <summary>
    /// Cached knob arrays, built on first access by the properties below; their element order
    /// defines the indices used everywhere else.
    /// </summary>
    private OutputFlowKnob[] outputFlow;
    private InputVariableKnob[] variableInputs;
    private OutputVariableKnob[] variableOutputs;

    #region Flow
    InputFlowKnob FlowInput;
    OutputFlowKnob FlowOutput;
    InputVariableKnob VarTargetInput;
    InputVariableKnob VarMaxAPInput;
    OutputVariableKnob VarWaypointOutput;
    OutputVariableKnob VarAPOutput;
    public InputFlowKnob InputFlow
    {
        get { return FlowInput; }
    }
    public OutputFlowKnob[] OutputFlow
    {
        get
        {
            if( outputFlow == null )
            {
                outputFlow = new OutputFlowKnob[] { FlowOutput };
            }
            return outputFlow;
        }
    }
    #endregion
    #region Variable
    public InputVariableKnob[] VariableInputs
    {
        get
        {
            if( variableInputs == null )
            {
                // Target first, max AP second, matching ClickIndex 0 and 1 in CheckInputKnobClick
                // and the indices DisconnectAll uses.
                variableInputs = new InputVariableKnob[] { VarTargetInput, VarMaxAPInput };
            }
            return variableInputs;
        }
    }
    public OutputVariableKnob[] VariableOutputs
    {
        get
        {
            if( variableOutputs == null )
            {
                // Waypoint name first, AP second, matching the indices set by
                // CheckOutputKnobClick.
                variableOutputs = new OutputVariableKnob[] { VarWaypointOutput, VarAPOutput };
            }
            return variableOutputs;
        }
    }
    #endregion
    /// <summary>
    /// Hit-tests the three input knobs in order (flow, target, max AP) and, on the first match,
    /// records the knob kind and its index within that kind for AssignNode to read. When nothing is
    /// hit it returns false and leaves the previous click state untouched.
    /// </summary>
    public override bool CheckInputKnobClick( Vector2 mousePos )
    {
        Vector2 mouse = mousePos;
        // Knob InteractArea rects are relative to the node window, so the mouse is shifted by the
        // window origin; e.g. a click at (300,120) on a window at (250,100) tests (50,20).
        mouse.x -= WindowSize.x;
        mouse.y -= WindowSize.y;
        if( FlowInput.InteractArea.Contains( mouse ) )
        {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
            return true;
        } else if( VarTargetInput.InteractArea.Contains( mouse ) ){
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 0;
            return true;
        } else if (VarMaxAPInput.InteractArea.Contains(mouse))
        {
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 1;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Works like CheckInputKnobClick, but for the flow output and the two variable outputs.
    /// </summary>
    public override bool CheckOutputKnobClick( Vector2 mousePos )
    {
        Vector2 mouse = mousePos;
        mouse.x -= WindowSize.x;
        mouse.y -= WindowSize.y;
        if( FlowOutput.InteractArea.Contains( mouse ) )
        {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 0;
            return true;
        } else if (VarWaypointOutput.InteractArea.Contains(mouse))
        {
            ClickType = ClickedKnobType.OutputVariable;
            ClickIndex = 0;
            return true;
        }
        else if (VarAPOutput.InteractArea.Contains(mouse))
        {
            ClickType = ClickedKnobType.OutputVariable;
            ClickIndex = 1;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Called on each of the two nodes being linked, and each side's ClickType says which knob was
    /// picked. Input-side calls do the validation, store the single Ancestor and then call
    /// node.AssignNode(this) so the output side appends a Successor. Output-side calls only append.
    /// </summary>
    public override void AssignNode( NodeBase node )
    {
        switch( ClickType )
        {
            case ( ClickedKnobType.InputFlow ):
                if (node.ClickType == ClickedKnobType.OutputFlow)
                {
                    // An input holds only one ancestor, so an existing link is torn down first,
                    // which also removes this node from the old ancestor's successor list.
                    if( FlowInput.Ancestor.Node != null )
                    {
                        RemoveConnection( new ConnectionInfo( ClickType, ClickIndex ), ConnectionInfo.zero );
                    }
                    FlowInput.Ancestor = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                    node.AssignNode( this );
                }
                break;
            case ( ClickedKnobType.InputVariable ):
                if (node.ClickType == ClickedKnobType.OutputVariable)
                {
                    ConnectionInfo incomingConnectionInfo = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                    // Asks the source node which type its chosen output carries; a type mismatch
                    // returns without changing either node.
                    VarTypes type = node.InputType(incomingConnectionInfo);
                    if (VariableInputs[ClickIndex].Type != type)
                    {
                        return;
                    }
                    if (VariableInputs[ClickIndex].Ancestor.Node != null)
                    {
                        RemoveConnection(new ConnectionInfo(ClickType, ClickIndex), ConnectionInfo.zero);
                    }
                    VariableInputs[ClickIndex].Ancestor = incomingConnectionInfo;
                    node.AssignNode(this);
                }
                break;
            case ( ClickedKnobType.OutputFlow ):
                if (node.ClickType == ClickedKnobType.InputFlow)
                {
                    // Outputs fan out to many inputs, so successors accumulate; an identical entry
                    // already in the list is not looked for.
                    FlowOutput.Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
                }
                break;
            case ( ClickedKnobType.OutputVariable ):
                if (node.ClickType == ClickedKnobType.InputVariable)
                {
                    VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
                }
                break;
        }
    }
    /// <summary>
    /// Removes one link and returns the ConnectionInfo that described it, or ConnectionInfo.zero
    /// when there was none. For inputs, info names the local input. For outputs, info.Node is the
    /// linked node and auxInfo.Index is that node's input index, so both are needed to pick the
    /// right successor.
    /// </summary>
    public override ConnectionInfo RemoveConnection( ConnectionInfo info, ConnectionInfo auxInfo )
    {
        ConnectionInfo result = ConnectionInfo.zero;
        switch( info.ConnectionType )
        {
            case ( ClickedKnobType.InputFlow ):
                // Special case (Ancestor is singular)
                if (FlowInput.Ancestor.Node != null)
                {
                    // Tells the ancestor to drop its successor entry that points at this node,
                    // passing this input's info as auxInfo so the ancestor can match the input
                    // index; the local reference is cleared afterwards.
                    FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
                    result = FlowInput.Ancestor;
                    FlowInput.Ancestor.Node = null;
                }
                break;
            case (ClickedKnobType.InputVariable):
                if (VariableInputs[info.Index].Ancestor.Node != null)
                {
                    VariableInputs[info.Index].Ancestor.Node.RemoveConnection(new ConnectionInfo(VariableInputs[info.Index].Ancestor.ConnectionType, VariableInputs[info.Index].Ancestor.Index, this), info);
                    result = VariableInputs[info.Index].Ancestor;
                    VariableInputs[info.Index].Ancestor.Node = null;
                }
                break;
            case ( ClickedKnobType.OutputFlow ):
                // Every successor that matches both node and index is removed; i-- re-checks the
                // slot the list shifted into after RemoveAt. If several entries match, result
                // holds the last one removed.
                for (int i = 0; i < FlowOutput.Successors.Count; i++)
                {
                    if (FlowOutput.Successors[i].Node == info.Node)
                    {
                        if (FlowOutput.Successors[i].Index == auxInfo.Index)
                        {
                            result = FlowOutput.Successors[i];
                            FlowOutput.Successors.RemoveAt(i);
                            i--;
                        }
                    }
                }
                break;
            case (ClickedKnobType.OutputVariable):
                for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++)
                {
                    if (VariableOutputs[info.Index].Successors[i].Node == info.Node)
                    {
                        if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index)
                        {
                            result = VariableOutputs[info.Index].Successors[i];
                            VariableOutputs[info.Index].Successors.RemoveAt(i);
                            i--;
                        }
                    }
                }
                break;
        }
        return result;
    }
    /// <summary>
    /// Returns a knob's rect in global canvas space. ind is only used for variable knobs, and
    /// unknown kinds fall back to the base implementation.
    /// </summary>
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow)
        {
            return TransformToGlobal(FlowInput.InteractArea);
        }
        if (type == ClickedKnobType.InputVariable)
        {
            return TransformToGlobal(VariableInputs[ind].InteractArea);
        }
        if (type == ClickedKnobType.OutputFlow)
        {
            return TransformToGlobal(FlowOutput.InteractArea);
        }
        if (type == ClickedKnobType.OutputVariable)
        {
            return TransformToGlobal(VariableOutputs[ind].InteractArea);
        }
        return base.GetHandleRect(type, ind);
    }
    /// <summary>
    /// Reports the type of this node's own output at info.Index; AssignNode on an input node calls
    /// this on the source node to type-check a new link.
    /// </summary>
    public override VarTypes InputType(ConnectionInfo info)
    {
        return VariableOutputs[info.Index].Type;
    }
    /// <summary>
    /// Breaks every link on both ends. Inputs are cleared through this node's RemoveConnection. For
    /// outputs, the linked node is asked to clear its own input, which goes through that node's
    /// removal logic.
    /// </summary>
    public override void DisconnectAll()
    {
        if (FlowInput.Ancestor.Node != null)
        {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0), ConnectionInfo.zero);
        }

        if (VarTargetInput.Ancestor.Node != null)
        {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0), ConnectionInfo.zero);
        }

        if (VarMaxAPInput.Ancestor.Node != null)
        {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 1), ConnectionInfo.zero);
        }

        if (FlowOutput.Successors.Count > 0)
        {
            // Walks backwards so that, if the successor's removal calls back and deletes entries
            // from this list, the remaining indices stay valid.
            for (int i = FlowOutput.Successors.Count - 1; i >= 0; i--)
            {
                ConnectionInfo missing = FlowOutput.Successors[i];
                missing.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, missing.Index), ConnectionInfo.zero);
            }
        }

        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            if (VariableOutputs[i].Successors.Count > 0)
            {
                for (int j = VariableOutputs[i].Successors.Count - 1; j >= 0; j--)
                {
                    ConnectionInfo missing = VariableOutputs[i].Successors[j];
                    missing.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, missing.Index), ConnectionInfo.zero);
                }
            }
        }
    }
    #endregion


    #region Serialization
    /// <summary>
    /// Builds a flat record of this node: each knob's rect and type plus its links as
    /// (serialization index, knob kind, knob index) triples, so links can be restored once all
    /// nodes exist again.
    /// </summary>
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        // Serialize own NodeBase vars
        BehaviourTreeScriptableObject.Node_Serialized result = base.SerializeNode();

        // Serialize own NodeInput/OutputInfo vars
        result.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        if( FlowInput.Ancestor.Node != null )
        {
            result.FlowInput.NodeIndices.Add(
            new BehaviourTreeScriptableObject.Connection_Serialized( FlowInput.Ancestor.Node.SerializationIndex,
            FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index ) );
        }


        result.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableInputs.Length];
        for (int i = 0; i < VariableInputs.Length; i++)
        {
            result.VariableInputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(VariableInputs[i].InteractArea, VariableInputs[i].Type);
            if( VariableInputs[i].Ancestor.Node != null )
            {
                result.VariableInputs[i].NodeIndices.Add(
                    new BehaviourTreeScriptableObject.Connection_Serialized( VariableInputs[i].Ancestor.Node.SerializationIndex,
                    VariableInputs[i].Ancestor.ConnectionType, VariableInputs[i].Ancestor.Index) );
            }
        }


        // There is exactly one flow output, stored at index 0, which is where DeserializeClass
        // reads it back.
        result.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        result.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(FlowOutput.InteractArea, VarTypes.Void);
        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            result.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowOutput.Successors[i].Node.SerializationIndex,
                FlowOutput.Successors[i].ConnectionType, FlowOutput.Successors[i].Index));
        }

        result.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            OutputVariableKnob vout = VariableOutputs[i];
            result.VariableOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(vout.InteractArea, vout.Type);
            for (int j = 0; j < vout.Successors.Count; j++)
            {
                result.VariableOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(vout.Successors[j].Node.SerializationIndex,
                    vout.Successors[j].ConnectionType, vout.Successors[j].Index));
            }
        }
        // Serialize the class type
        result.ClassType = (int)BehaviourTreeScriptableObject.NodeType.FlyerSearchNode;
        return result;
    }
    /// <summary>
    /// Restores knob rects and links from data. nodes must already hold every node of the tree,
    /// indexed by the NodeId values written in SerializeNode, because links are resolved by plain
    /// list lookup.
    /// </summary>
    public override void DeserializeClass( BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes )
    {
        // Deserialize the base class
        base.DeserializeClass( data, nodes );

        // Deserialize the knobs
        // Inputs //
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        // An input stores at most one entry, so only the first is read.
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }

        for (int i = 0; i < data.VariableInputs.Length; i++)
        {
            VariableInputs[i].InteractArea = data.VariableInputs[i].InteractArea;
            if (data.VariableInputs[i].NodeIndices.Count > 0)
            {
                VariableInputs[i].Ancestor.Node = nodes[data.VariableInputs[i].NodeIndices[0].NodeId];
                VariableInputs[i].Ancestor.ConnectionType = data.VariableInputs[i].NodeIndices[0].ConnectionType;
                VariableInputs[i].Ancestor.Index = data.VariableInputs[i].NodeIndices[0].Index;
                // Type is copied only for connected inputs; unconnected ones keep the type set in
                // the constructor.
                VariableInputs[i].Type = data.VariableInputs[i].VarType;
            }
        }

        // Outputs //
        FlowOutput.InteractArea = data.FlowOutputs[0].InteractArea;
        for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
        {
            FlowOutput.Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[i].ConnectionType, data.FlowOutputs[0].NodeIndices[i].Index,
                nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
        }

        for (int i = 0; i < data.VariableOutputs.Length; i++)
        {
            OutputVariableKnob vo = VariableOutputs[i];
            vo.InteractArea = data.VariableOutputs[i].InteractArea;
            for (int j = 0; j < data.VariableOutputs[i].NodeIndices.Count; j++)
            {
                vo.Successors.Add(new ConnectionInfo(data.VariableOutputs[i].NodeIndices[j].ConnectionType,
                    data.VariableOutputs[i].NodeIndices[j].Index, nodes[data.VariableOutputs[i].NodeIndices[j].NodeId]));
            }
        }
    }
    #endregion


    #region Node Functions Overload
    /// <summary>
    /// Both variable inputs must be connected, since their ancestors are read directly. ForceValues
    /// runs before the flow successors are asked for their instructions, so those successors
    /// receive this run's values. The list holds the base instructions first, then each successor's
    /// in list order.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> instructions = base.GetInstructions(actor);

        GameObject target = ((IVariableOutput)VarTargetInput.Ancestor.Node).GetObject(VarTargetInput.Ancestor.Index, actor);
        Actor target_actor = target.GetComponent<Actor>();
        // Aims at the target's current waypoint shifted by its TargetOffset, not at the target's
        // transform.
        Vector2 target_position = target_actor.CurrentWaypoint.Position + target_actor.TargetOffset;
        int max_ap = ((IVariableOutput)VarMaxAPInput.Ancestor.Node).GetInt(VarMaxAPInput.Ancestor.Index, actor);


        Evaluate(actor, target_position, max_ap);
        ForceValues(actor);

        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            List<EnemyActor.AIInstruction> nextInstructions = FlowOutput.Successors[i].Node.GetInstructions(actor);
            instructions.AddRange(nextInstructions);
        }
        return instructions;
    }
    /// <summary>
    /// Pushes the last Evaluate results into every node linked to each output, using each
    /// successor's input index; call this after Evaluate so the values are current.
    /// </summary>
    public void ForceValues(EnemyActor act)
    {
        for (int i = 0; i < VarWaypointOutput.Successors.Count; i++)
        {
            ((IVariableInput)VarWaypointOutput.Successors[i].Node).SetInput(VarWaypointOutput.Successors[i].Index,
                WaypointResult, act);
        }
        for (int i = 0; i < VarAPOutput.Successors.Count; i++)
        {
            ((IVariableInput)VarAPOutput.Successors[i].Node).SetInput(VarAPOutput.Successors[i].Index,
                APNeededResult, act);
        }
    }
    /// <summary>
    /// Results of the most recent Evaluate, reset at its start and read by ForceValues.
    /// </summary>
    private string WaypointResult;
    private int APNeededResult;
    private bool ExceededDistatnce;
    /// <summary>
    /// Expands waypoints from the actor's current one in order of path length, testing each for a
    /// shot at target. Movement is budgeted in bands of MoveSpeed steps per action point. When the
    /// first node beyond the current band is dequeued, a random candidate found so far is chosen,
    /// preferring clear line of sight over cover line of sight. If no candidate exists yet, the
    /// band grows by one AP. If the queue runs out, a candidate is picked without the band check.
    /// </summary>
    public void Evaluate( EnemyActor act, Vector2 target, int maxAp )
    {
        ExceededDistatnce = false;
        WaypointResult = string.Empty;
        APNeededResult = 0;


        List<NavigationMesh2D.Waypoint> discovered = new List<NavigationMesh2D.Waypoint>();
        // Waypoints returned by GetTakenWaypoints start out as discovered, so the search neither
        // ends on them nor paths through them.
        discovered.AddRange( act.BattleArena.GetTakenWaypoints( act ) );

        List<NavigationNode> queue = new List<NavigationNode>();

        List<NavigationNode> potentialPositions = new List<NavigationNode>();
        List<NavigationNode> potentialPositions2 = new List<NavigationNode>();

        // The ray offset sets where shots start relative to a waypoint: x from the hip bone, y
        // from the straight-aim bone, both made relative to the current waypoint so the offset can
        // be reapplied at every candidate.
        Vector2 initialOffset = act.WeaponController.HipBone.position;
        initialOffset.y = act.WeaponController.StraightAimBone.position.y;
        initialOffset -= (Vector2)act.CurrentWaypoint.Position;

        queue.Add( new NavigationNode( act.CurrentWaypoint, initialOffset, target ) );
        // One AP allows MoveSpeed steps; e.g. MoveSpeed 3 gives a band of 3 steps, then 6 once ap
        // becomes 2.
        int ap = 1;
        int current_max_distance = act.MoveSpeed * ap;

        while( queue.Count > 0 )
        {
            // The queue is re-sorted after every expansion, so index 0 is a shortest unexpanded
            // road.
            NavigationNode current_node = queue[0];
            queue.RemoveAt( 0 );
            discovered.Add( current_node.Current );

            // limit the amount of movement done based on the agent speed
            if(current_node.Road.Count - 1 > current_max_distance )
            {
                // Road.Count - 1 is the number of steps taken; e.g. with MoveSpeed 3 and ap 1, a
                // road of 5 waypoints (4 steps) ends the first band. maxSteps is the most steps
                // the AP cap allows.
                int maxSteps = maxAp * act.MoveSpeed;
                if( potentialPositions.Count > 0)
                {
                    int index = Random.Range( 0, potentialPositions.Count );
                    // Road.Count <= maxSteps means the whole road fits the cap. Otherwise
                    // Road.Count exceeds maxSteps, so Road[maxSteps] in the else branch is a valid
                    // index.
                    if( potentialPositions[index].Road.Count <= maxSteps )
                    {
                        WaypointResult = potentialPositions[index].Current.Name;
                        APNeededResult = ap;
                    } else
                    {
                        // The chosen point is further than maxAp allows, so the agent is sent to
                        // the last waypoint it can reach. With MoveSpeed 3 and maxAp 2, maxSteps
                        // is 6 and Road[6] is the waypoint six steps from the start.
                        WaypointResult = potentialPositions[index].Road[maxSteps].Name;
                        APNeededResult = maxAp;
                    }
                    return;
                }
                // Cover line-of-sight candidates are only used when no clear line-of-sight
                // candidate has been found.
                if (potentialPositions2.Count > 0)
                {
                    int index = Random.Range(0, potentialPositions2.Count);
                    if (potentialPositions2[index].Road.Count <= maxSteps)
                    {
                        WaypointResult = potentialPositions2[index].Current.Name;
                        APNeededResult = ap;
                    }
                    else
                    {
                        WaypointResult = potentialPositions2[index].Road[maxSteps].Name;
                        APNeededResult = maxAp;
                    }
                    return;
                }

                // No candidate in this band yet, so the band widens by one AP; the dequeued node
                // is still tested and expanded below.
                ap++;
                current_max_distance = act.MoveSpeed * ap;

                if( ap >= maxAp)
                {
                    ExceededDistatnce = true;
                }
            }

            // if it is a viable position hide it away
            NavigationMesh2D.Waypoint wp = current_node.Current;
            // A viable spot needs the relevant line of sight and a distance strictly between
            // MinShootRange and ShootRange; one node can land in both lists.
            if( current_node.LoS && current_node.Distance < act.ShootRange && current_node.Distance > act.MinShootRange)
            {
                potentialPositions.Add( current_node );
            }
            if( current_node.LoSWithCover && current_node.Distance < act.ShootRange && current_node.Distance > act.MinShootRange )
            {
                potentialPositions2.Add( current_node );
            }

            // Neighbours come from each link's other end; waypoints already marked discovered
            // (taken, or already dequeued) are not queued again.
            for( int j = 0; j < wp.Links.Count; j++ )
            {
                NavigationMesh2D.Waypoint temp = wp.Links[j].Other( wp );
                if( discovered.Contains( temp ) )
                {
                    continue;
                }
                queue.Add( new NavigationNode( current_node, temp ) );
            }
            queue.Sort(); // sorts it by road length
        }
        // Reached only when the queue empties before a band check fires. The candidate's endpoint
        // is used as is, and if both lists are empty the results keep the values reset at the
        // start.
        if( potentialPositions.Count > 0 )
        {
            int index = Random.Range( 0, potentialPositions.Count );
            WaypointResult = potentialPositions[index].Current.Name;
            APNeededResult = ap;

            return;
        }else if(  potentialPositions2.Count > 0 )
        {
            int index = Random.Range( 0, potentialPositions2.Count );
            WaypointResult = potentialPositions2[index].Current.Name;
            APNeededResult = ap;

            return;
        }
    }
    /// <summary>
    /// Search state for one path: the waypoints walked so far plus the line-of-sight results from
    /// its last waypoint, computed once at construction.
    /// </summary>
    public class NavigationNode : System.IComparable
    {
        public List<NavigationMesh2D.Waypoint> Road;
        public Vector2 RayOffset;
        public Vector2 Target;
        public Actor.Factions Faction;
        public float Distance;
        public float Angle;
        public bool LoS, LoSWithCover;
        public NavigationNode( NavigationMesh2D.Waypoint start, Vector2 rayOffset, Vector2 target )
        {
            Road = new List<NavigationMesh2D.Waypoint>() { start };
            RayOffset = rayOffset;
            Target = target;
            Cast();
        }
        /// <summary>
        /// Copies the parent's road before appending, so sibling branches never share a list.
        /// </summary>
        public NavigationNode( NavigationNode original, NavigationMesh2D.Waypoint nuWay )
        {
            Road = new List<NavigationMesh2D.Waypoint>();
            Road.AddRange( original.Road );
            Road.Add( nuWay );
            RayOffset = original.RayOffset;
            Target = original.Target;
            Cast();
        }
        /// <summary>
        /// Returns null only when Road is null or empty, which neither constructor produces.
        /// </summary>
        public NavigationMesh2D.Waypoint Current
        {
            get { return Road != null && Road.Count > 0 ? Road[Road.Count - 1] : null; }
        }
        /// <summary>
        /// Casts from Current plus RayOffset to Target. LoS is cleared by any non-trigger hit
        /// without a ColliderPenetrableByAmmo component. LoSWithCover is cleared only by such cover
        /// that CanPenetrate rejects for Faction. Triggers and penetrable cover affect neither
        /// flag.
        /// </summary>
        public void Cast()
        {
            Vector2 start = Current.Position + RayOffset;
            // Distance is measured from the offset start point, not from the waypoint itself.
            Distance = (Target - start).magnitude;
            RaycastHit2D[] hits = Physics2D.LinecastAll(start, Target, MasksHolder.Instance.ArenaTargetingLineMask );
            LoS = true;
            LoSWithCover = true;
            for (int i = 0; i < hits.Length; i++)
            {
                // dont count triggers
                if (hits[i].collider.isTrigger)
                {
                    continue;
                }
                ColliderPenetrableByAmmo cover = hits[i].collider.GetComponent<ColliderPenetrableByAmmo>();
                if (cover != null)
                {
                    if (cover.CanPenetrate(Faction))
                    {
                        continue;
                    }

                    LoSWithCover = false;
                } else
                {
                    LoS       = false;
                }
            }
        }
        /// <summary>
        /// Orders by road length only, which is what queue.Sort in Evaluate relies on; roads of
        /// equal length compare as 0.
        /// </summary>
        public int CompareTo( object obj)
        {
            NavigationNode other = obj as NavigationNode;
            return Road.Count - other.Road.Count;
        }
    }
    /// <summary>
    /// Re-applies the fixed knob types, which DeserializeClass overwrites for connected inputs with
    /// whatever type was stored.
    /// </summary>
    public override void FixVariableTypes()
    {
        base.FixVariableTypes();

        VarTargetInput.Type = VarTypes.GameObject;
        VarMaxAPInput.Type = VarTypes.Int; 
        VarWaypointOutput.Type = VarTypes.String; 
        VarAPOutput.Type = VarTypes.Int; 
    }
    #endregion

    #region IVariableIO Functions
    public bool GetBool(int index, EnemyActor actor)
    {
        throw new System.NotImplementedException();
    }
    public float GetFloat(int index, EnemyActor actor)
    {
        throw new System.NotImplementedException();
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
    public void SetInput(int ind, bool inp, EnemyActor act)
    {
        throw new System.NotImplementedException();
    }
    public void SetInput(int ind, int inp, EnemyActor act)
    {
        throw new System.NotImplementedException();
    }
    public void SetInput(int ind, float inp, EnemyActor act)
    {
        throw new System.NotImplementedException();
    }
    public void SetInput(int ind, Vector2 inp, EnemyActor act)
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
    #endregion
}
