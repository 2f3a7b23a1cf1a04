/*
 * Works as a behaviour-tree editor node that picks a navigation waypoint from which an enemy actor
 * can shoot a target, and reports the waypoint name, an AP cost and a float. In the editor it
 * handles knob hit-testing, linking and unlinking with other nodes, and saving and loading its
 * links by serialization index. At run time, Evaluate reads the target from the linked GameObject
 * input and runs one of four searches chosen by EvalType; each search writes WaypointName, APCount
 * and FloatOutput. Those three fields are then pushed to connected inputs (ForceValues, SetInput)
 * or pulled by index through GetString, GetInt and GetFloat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GetInRangeNode : NodeBase, IFlowInput, IFlowOutput, IVariableInput, IVariableOutput
{
    /// <summary>
    /// Only one ancestor can feed this flow input; AssignNode replaces an existing link rather than
    /// adding a second one.
    /// </summary>
    public InputFlowKnob FlowInput;
    public InputVariableKnob PlayerObjectInput;
    /// <summary>
    /// Optional integer budget in AP; each search multiplies it by the actor's MoveSpeed before
    /// comparing it with path lengths or prices.
    /// </summary>
    public InputVariableKnob MaxApToUse;
    public OutputFlowKnob FlowOutput;
    public OutputVariableKnob WaypointOutput;
    public OutputVariableKnob APOutput;
    /// <summary>
    /// The float written here depends on the mode: an aim angle in three searches, a distance in
    /// ClosestWithGivenAP.
    /// </summary>
    public OutputVariableKnob AngleOutput;
    
    public GetInRangeNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
    {
        NodeName = "Get In Range Node";
        WindowSize = new Rect(pos, new Vector2(230f, 150f));
        FlowKnobTexture = flowTex;
        VarKnobTexture = varTex;
        FlowInput = new InputFlowKnob();
        PlayerObjectInput = new InputVariableKnob();
        FlowOutput = new OutputFlowKnob();
        WaypointOutput = new OutputVariableKnob();
        APOutput = new OutputVariableKnob();
        AngleOutput = new OutputVariableKnob();
        MaxApToUse = new InputVariableKnob();
        MaxApToUse.Type = VarTypes.Int;

        // -1 with ClickType None means no knob is currently selected until a Check*KnobClick call
        // hits one.
        ClickIndex = -1;
        EvalType = SearchType.ClosestWithMinAP;
        ClickType = ClickedKnobType.None;
        PlayerObjectInput.Type = VarTypes.GameObject;
        WaypointOutput.Type = VarTypes.String;
        APOutput.Type = VarTypes.Int;
        AngleOutput.Type = VarTypes.Float;
    }
    
    public Texture2D FlowKnobTexture { get; set; }
    public Texture2D VarKnobTexture { get; set; }
    public InputFlowKnob InputFlow { get { return FlowInput; } }
    /// <summary>
    /// These array properties build a new array on every access but wrap the same knob instances,
    /// so element order is the index contract: inputs 0 = player object, 1 = max AP; outputs 0 =
    /// waypoint, 1 = AP, 2 = angle.
    /// </summary>
    public OutputFlowKnob[] OutputFlow { get { return new OutputFlowKnob[] { FlowOutput }; } }
    public InputVariableKnob[] VariableInputs { get { return new InputVariableKnob[] { PlayerObjectInput, MaxApToUse }; } }
    public OutputVariableKnob[] VariableOutputs { get { return new OutputVariableKnob[] { WaypointOutput, APOutput, AngleOutput }; } }
    
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Knob areas are stored relative to the node window, so the mouse position is shifted by
        // the window origin before hit-testing.
        Vector2 winMousePos = mousePos;
        winMousePos.x -= WindowSize.x;
        winMousePos.y -= WindowSize.y;
        if (FlowInput.InteractArea.Contains(winMousePos))
        {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
            return true;
        }
        if (PlayerObjectInput.InteractArea.Contains(winMousePos))
        {
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 0;
            return true;
        }
        if (MaxApToUse.InteractArea.Contains(winMousePos))
        {
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 1;
            return true;
        }
        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 winMousePos = mousePos;
        winMousePos.x -= WindowSize.x;
        winMousePos.y -= WindowSize.y;
        if (FlowOutput.InteractArea.Contains(winMousePos))
        {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 0;
            return true;
        }
        // The loop index doubles as ClickIndex, so it follows the output order waypoint, AP,
        // angle.
        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            if (VariableOutputs[i].InteractArea.Contains(winMousePos))
            {
                ClickType = ClickedKnobType.OutputVariable;
                ClickIndex = i;
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Called on both ends of a drag: this node's ClickType says which of its knobs was clicked and
    /// node.ClickType says which knob on the other node. Input cases complete the link by calling
    /// node.AssignNode(this), so the output side adds the successor entry; output cases only add
    /// and rely on that call from the input side.
    /// </summary>
    public override void AssignNode(NodeBase node)
    {
        switch (ClickType)
        {
            case ClickedKnobType.InputFlow:
                if (node.ClickType != ClickedKnobType.OutputFlow)
                    return;
                // An input holds a single ancestor, so any existing link is torn down first, which
                // also removes this node from the old ancestor's successor list.
                if (FlowInput.Ancestor.Node != null)
                    RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, null), ConnectionInfo.zero);
                FlowInput.Ancestor = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                node.AssignNode(this);
                break;
            case ClickedKnobType.InputVariable:
                if (node.ClickType != ClickedKnobType.OutputVariable)
                    return;
                ConnectionInfo inputInfo = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                // Asks the source node for the type of its chosen output; for example, a string
                // output offered to index 0 fails the GameObject check below and the link is
                // refused.
                VarTypes nodeType = node.InputType(inputInfo);
                if ((ClickIndex == 0 && nodeType != VarTypes.GameObject) || (ClickIndex == 1 && nodeType != VarTypes.Int))
                    return;
                if (VariableInputs[ClickIndex].Ancestor.Node != null)
                    RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, null), ConnectionInfo.zero);
                VariableInputs[ClickIndex].Ancestor = inputInfo;
                node.AssignNode(this);
                break;
            case ClickedKnobType.OutputFlow:
                if (node.ClickType != ClickedKnobType.InputFlow)
                    return;
                FlowOutput.Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
                break;
            case ClickedKnobType.OutputVariable:
                if (node.ClickType != ClickedKnobType.InputVariable)
                    return;
                VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
                break;
        }
    }
    
    /// <summary>
    /// For input knobs this unlinks the stored ancestor and returns it; for output knobs it removes
    /// successors matching info.Node whose input index equals auxInfo.Index. Returns
    /// ConnectionInfo.zero when nothing was removed.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo connInfo = ConnectionInfo.zero;
        switch (info.ConnectionType)
        {
            case ClickedKnobType.InputFlow:
                if (FlowInput.Ancestor.Node == null)
                    return connInfo;
                // Passes info as the aux argument so the ancestor can match its successor entry by
                // this node and this input's index before the local link is cleared.
                FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
                connInfo = FlowInput.Ancestor;
                FlowInput.Ancestor.Node = null;
                break;
            case ClickedKnobType.InputVariable:
                if (VariableInputs[info.Index].Ancestor.Node == null)
                    return connInfo;
                VariableInputs[info.Index].Ancestor.Node.RemoveConnection(new ConnectionInfo(VariableInputs[info.Index].Ancestor.ConnectionType, VariableInputs[info.Index].Ancestor.Index, this), info);
                connInfo = VariableInputs[info.Index].Ancestor;
                VariableInputs[info.Index].Ancestor.Node = null;
                break;
            case ClickedKnobType.OutputFlow:
                for (int i = 0; i < FlowOutput.Successors.Count; i++)
                {
                    if (FlowOutput.Successors[i].Node == info.Node)
                    {
                        if (FlowOutput.Successors[i].Index == auxInfo.Index)
                        {
                            connInfo = FlowOutput.Successors[i];
                            // Decrementing i after RemoveAt keeps the next entry, which shifted
                            // into slot i, from being skipped.
                            FlowOutput.Successors.RemoveAt(i--);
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
                            connInfo = VariableOutputs[info.Index].Successors[i];
                            VariableOutputs[info.Index].Successors.RemoveAt(i--);
                        }
                    }
                }
                break;
        }
        return connInfo;
    }
    
    /// <summary>
    /// Converts a knob's window-local area to global coordinates for drawing connection lines;
    /// types not handled here fall through to the base class.
    /// </summary>
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow)
            return TransformToGlobal(FlowInput.InteractArea);
        if (type == ClickedKnobType.InputVariable)
            return TransformToGlobal(VariableInputs[ind].InteractArea);
        if (type == ClickedKnobType.OutputFlow)
            return TransformToGlobal(FlowOutput.InteractArea);
        if (type == ClickedKnobType.OutputVariable)
            return TransformToGlobal(VariableOutputs[ind].InteractArea);
        return base.GetHandleRect(type, ind);
    }

    /// <summary>
    /// Other nodes call this when linking to one of this node's outputs; info.Index picks the
    /// output, so 1 yields Int.
    /// </summary>
    public override VarTypes InputType(ConnectionInfo info)
    {
        return VariableOutputs[info.Index].Type;
    }
    
    public override void DisconnectAll()
    {
        if (FlowInput.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);
        if (PlayerObjectInput.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), ConnectionInfo.zero);
        if (MaxApToUse.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 1, null), ConnectionInfo.zero);
        if (FlowOutput.Successors.Count > 0)
        {
            // Iterates backwards because each successor's RemoveConnection calls back into this
            // node's RemoveConnection, which deletes the entry from Successors during the loop.
            for (int i = FlowOutput.Successors.Count - 1; i >= 0; i--)
            {
                ConnectionInfo succ = FlowOutput.Successors[i];
                succ.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, succ.Index, null), ConnectionInfo.zero);
            }
        }
        for (int o = 0; o < VariableOutputs.Length; o++)
        {
            if (VariableOutputs[o].Successors.Count > 0)
            {
                for (int i = VariableOutputs[o].Successors.Count - 1; i >= 0; i--)
                {
                    ConnectionInfo succ = VariableOutputs[o].Successors[i];
                    succ.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, succ.Index, null), ConnectionInfo.zero);
                }
            }
        }
    }
    
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized saveData = base.SerializeNode();
        // Flow knobs carry no value, so they are saved as Void; variable knobs keep their real
        // type.
        saveData.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        if (FlowInput.Ancestor.Node != null)
            saveData.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        // Connections are saved as the other node's SerializationIndex plus knob type and index,
        // so DeserializeClass can resolve them against the loaded node list.
        saveData.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableInputs.Length];
        for (int i = 0; i < VariableInputs.Length; i++)
        {
            saveData.VariableInputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(VariableInputs[i].InteractArea, VariableInputs[i].Type);
            if (VariableInputs[i].Ancestor.Node != null)
                saveData.VariableInputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VariableInputs[i].Ancestor.Node.SerializationIndex, VariableInputs[i].Ancestor.ConnectionType, VariableInputs[i].Ancestor.Index));
        }
        saveData.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        saveData.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(FlowOutput.InteractArea, VarTypes.Void);
        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            saveData.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowOutput.Successors[i].Node.SerializationIndex, FlowOutput.Successors[i].ConnectionType, FlowOutput.Successors[i].Index));
        }
        saveData.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
        for (int o = 0; o < VariableOutputs.Length; o++)
        {
            OutputVariableKnob output = VariableOutputs[o];
            saveData.VariableOutputs[o] = new BehaviourTreeScriptableObject.IO_Serialized(output.InteractArea, output.Type);
            for (int i = 0; i < output.Successors.Count; i++)
            {
                saveData.VariableOutputs[o].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(output.Successors[i].Node.SerializationIndex, output.Successors[i].ConnectionType, output.Successors[i].Index));
            }
        }
        // The chosen search mode is stored in the generic SelectedPopup slot and restored from it
        // on load.
        saveData.SelectedPopup = (int)EvalType;
        saveData.ClassType = (int)BehaviourTreeScriptableObject.NodeType.GetInRangeNode;
        return saveData;
    }
    
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            // NodeId indexes the nodes list directly, so the list must be ordered by
            // SerializationIndex when this runs.
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }
        PlayerObjectInput.InteractArea = data.VariableInputs[0].InteractArea;
        if (data.VariableInputs[0].NodeIndices.Count > 0)
        {
            PlayerObjectInput.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            PlayerObjectInput.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
            PlayerObjectInput.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
            PlayerObjectInput.Type = data.VariableInputs[0].VarType;
        }
        // Saved data with a single variable input is accepted; MaxApToUse then keeps its
        // constructor defaults and stays unlinked.
        if (data.VariableInputs.Length > 1)
        {
            MaxApToUse.InteractArea = data.VariableInputs[1].InteractArea;
            if (data.VariableInputs[1].NodeIndices.Count > 0)
            {
                MaxApToUse.Ancestor.Node = nodes[data.VariableInputs[1].NodeIndices[0].NodeId];
                MaxApToUse.Ancestor.ConnectionType = data.VariableInputs[1].NodeIndices[0].ConnectionType;
                MaxApToUse.Ancestor.Index = data.VariableInputs[1].NodeIndices[0].Index;
                MaxApToUse.Type = data.VariableInputs[1].VarType;
            }
        }
        FlowOutput.InteractArea = data.FlowOutputs[0].InteractArea;
        for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
        {
            FlowOutput.Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[i].ConnectionType, data.FlowOutputs[0].NodeIndices[i].Index, nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
        }
        // Uses the saved output count to index VariableOutputs, which holds three knobs.
        for (int o = 0; o < data.VariableOutputs.Length; o++)
        {
            OutputVariableKnob output = VariableOutputs[o];
            output.InteractArea = data.VariableOutputs[o].InteractArea;
            for (int i = 0; i < data.VariableOutputs[o].NodeIndices.Count; i++)
            {
                output.Successors.Add(new ConnectionInfo(data.VariableOutputs[o].NodeIndices[i].ConnectionType, data.VariableOutputs[o].NodeIndices[i].Index, nodes[data.VariableOutputs[o].NodeIndices[i].NodeId]));
            }
        }
        EvalType = (SearchType)data.SelectedPopup;
    }
    
    /// <summary>
    /// Results of the last Evaluate, cached so ForceValues and the getters can hand them out; a
    /// search that finds nothing resets or leaves them depending on the mode.
    /// </summary>
    public string WaypointName;
    public int APCount;
    public float FloatOutput;
    public SearchType EvalType;

    /// <summary>
    /// The order matters: values are evaluated and pushed into connected variable inputs before
    /// successors build their instructions, so successors see this tick's waypoint, AP and angle.
    /// Successor instructions are appended in link order after the base instructions.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> result = base.GetInstructions(actor);
        Evaluate(actor);
        ForceValues(actor);
        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            List<EnemyActor.AIInstruction> successor = FlowOutput.Successors[i].Node.GetInstructions(actor);
            result.AddRange(successor);
        }
        return result;
    }

    /// <summary>
    /// Pushes each cached output to every linked input, using the successor's input index and the
    /// overload matching the value's type (string, int, float).
    /// </summary>
    public void ForceValues(EnemyActor actor)
    {
        for (int i = 0; i < WaypointOutput.Successors.Count; i++)
        {
            (WaypointOutput.Successors[i].Node as IVariableInput).SetInput(WaypointOutput.Successors[i].Index, WaypointName, actor);
        }
        for (int i = 0; i < APOutput.Successors.Count; i++)
        {
            (APOutput.Successors[i].Node as IVariableInput).SetInput(APOutput.Successors[i].Index, APCount, actor);
        }
        for (int i = 0; i < AngleOutput.Successors.Count; i++)
        {
            (AngleOutput.Successors[i].Node as IVariableInput).SetInput(AngleOutput.Successors[i].Index, FloatOutput, actor);
        }
    }

    public void Evaluate(EnemyActor actor)
    {
        // State is recorded before the target check, so it is recorded even when the search is
        // skipped.
        ParentTree.RecordVariableState(SerializationIndex, actor);
        Actor target = null;
        if (PlayerObjectInput.Ancestor.Node != null)
        {
            GameObject targetObj = (PlayerObjectInput.Ancestor.Node as IVariableOutput).GetObject(PlayerObjectInput.Ancestor.Index, actor);
            if (targetObj != null)
                target = targetObj.GetComponent<Actor>();
        }
        // Without a linked input or an Actor component on the object, no search runs and the
        // outputs keep whatever the previous evaluation left.
        if (target == null)
            return;
        // TargetOffset shifts the aim point from the target's transform position, so range, angle
        // and line-of-sight tests all aim at that shifted point.
        Vector2 targetPos = (Vector2)target.transform.position + target.TargetOffset;
        switch (EvalType)
        {
            case SearchType.ClosestWithMinAP:
                FindClosestToTargetWithMinAp(actor, targetPos);
                break;
            case SearchType.RandomPointInRange:
                GetRandomPointInRange(actor, targetPos);
                break;
            case SearchType.FurthestInRangeAndLoS:
                FurthestWithinRange(actor, targetPos);
                break;
            case SearchType.ClosestWithGivenAP:
                FindClosestToTargetWithGivenAp(actor, targetPos);
                break;
        }
    }

    /// <summary>
    /// Collects waypoints within shooting range that are no further from the target than the
    /// actor's current shot origin, orders them with NavigationNode.CompareTo, then walks them
    /// trying A* paths until one fits the budget. A path that is too long is scanned backwards for
    /// the furthest point along it that is both affordable and in range. FloatOutput is set to a
    /// distance here.
    /// </summary>
    public void FindClosestToTargetWithGivenAp(EnemyActor act, Vector2 target)
    {
        WaypointName = string.Empty;
        // An unlinked budget defaults to 100 AP; for example 3 AP with MoveSpeed 2 allows paths of
        // 6 waypoints.
        int maxAPCount = MaxApToUse.Ancestor.Node == null ? 100 : (MaxApToUse.Ancestor.Node as IVariableOutput).GetInt(MaxApToUse.Ancestor.Index, act);
        maxAPCount *= act.MoveSpeed;
        List<NavigationNode> inRangeWaypoints = new List<NavigationNode>();
        // The shot origin is approximated by the hip bone's x and the straight aim bone's y, made
        // relative to the current waypoint; adding it to any waypoint position estimates where a
        // shot would start if the actor stood there.
        Vector2 rayOffset = act.WeaponController.HipBone.position;
        rayOffset.y = act.WeaponController.StraightAimBone.position.y;
        rayOffset -= act.CurrentWaypoint.Position;
        // Distance from the current shot origin caps the candidates, so only waypoints at least as
        // close to the target as now qualify.
        float maxDist = (target - (act.CurrentWaypoint.Position + rayOffset)).magnitude;
        for (int i = 0; i < act.BattleArena.NavMesh.NavMeshPoints.Count; i++)
        {
            NavigationMesh2D.Waypoint way = act.BattleArena.NavMesh.NavMeshPoints[i];
            Vector2 dist = target - (way.Position + rayOffset);
            if (dist.magnitude < act.ShootRange && dist.magnitude > act.MinShootRange && dist.magnitude <= maxDist)
                inRangeWaypoints.Add(new NavigationNode(target, rayOffset, null, way));
        }
        inRangeWaypoints.Sort();
        List<NavigationMesh2D.Waypoint> takenWaypoints = act.BattleArena.GetTakenWaypoints(act);
        List<NavigationMesh2D.Waypoint> blockingWaypoints = act.BattleArena.GetBlockingWaypoints(act);

        float shortestDistance = -1f;
        for (int i = 0; i < inRangeWaypoints.Count; i++)
        {
            List<NavigationMesh2D.Waypoint> path = act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, inRangeWaypoints[i].Current.Position, act.Motion, takenWaypoints, blockingWaypoints, NavigationMesh2D.WaypointType.Regular);
            if (path.Count <= maxAPCount)
            {
                if (shortestDistance < 0f || shortestDistance > inRangeWaypoints[i].Distance)
                {
                    WaypointName = inRangeWaypoints[i].Current.Name;
                    // Converts the waypoint count back to AP by rounding up: a 5-waypoint path
                    // with MoveSpeed 2 gives ceil(2.5) = 3.
                    APCount = Mathf.CeilToInt((float)path.Count / act.MoveSpeed);
                    FloatOutput = inRangeWaypoints[i].Distance;
                    break;
                }
            }
            else
            {
                // Starts at the second-to-last path point and walks back toward the start, looking
                // for the furthest affordable stop along the over-long path.
                for (int j = path.Count - 2; j >= 0; j--)
                {
                    for (int k = i + 1; k < inRangeWaypoints.Count; k++)
                    {
                        if (inRangeWaypoints[k].Current == path[j])
                        {
                            // A later candidate that lies on this path is dropped from the list,
                            // since this scan already considers it.
                            inRangeWaypoints.RemoveAt(k);
                            break;
                        }
                    }
                    Vector2 dist = path[j].Position + rayOffset - target;
                    // The path index j is used as the waypoint count to reach that point, so it is
                    // compared with the scaled budget directly.
                    if (j <= maxAPCount && dist.magnitude < act.ShootRange && dist.magnitude > act.MinShootRange && dist.magnitude <= maxDist)
                    {
                        WaypointName = path[j].Name;
                        APCount = Mathf.CeilToInt((float)j / act.MoveSpeed);
                        shortestDistance = dist.magnitude;
                        FloatOutput = shortestDistance;
                        break;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Explores the waypoint graph from the actor's current waypoint, always expanding the last
    /// entry of the sorted open list, and keeps the candidate with the lowest AP and, within that,
    /// the shortest distance. A candidate must be within range, have line of sight, sit inside the
    /// weapon's aim limits and not be taken by another actor. FloatOutput receives the signed aim
    /// angle.
    /// </summary>
    public void FindClosestToTargetWithMinAp(EnemyActor actor, Vector2 target)
    {
        List<NavigationMesh2D.Waypoint> breadCrumbs = new List<NavigationMesh2D.Waypoint>();
        List<NavigationNode> waypoints = new List<NavigationNode>();
        Vector2 rayOffset = actor.WeaponController.HipBone.position;
        rayOffset.y = actor.WeaponController.StraightAimBone.position.y;
        rayOffset -= actor.CurrentWaypoint.Position;
        waypoints.Add(new NavigationNode(target, rayOffset, breadCrumbs, actor.CurrentWaypoint));
        WaypointName = string.Empty;
        APCount = 0;
        FloatOutput = 0;

        List<NavigationMesh2D.Waypoint> takenWaypoints = actor.BattleArena.GetTakenWaypoints(actor);
        List<NavigationMesh2D.Waypoint> blockingWaypoints = actor.BattleArena.GetBlockingWaypoints(actor);
        // Seeding the visited list with blocking waypoints keeps the search from ever stepping
        // onto or through them.
        breadCrumbs.AddRange(blockingWaypoints);

        // Sentinels: any in-range candidate is nearer than 1000 units and cheaper than 100 AP in
        // practice, so the first qualifying node sets the result.
        float shortestDistance = 1000f;
        int resultPath = 100;
        while (waypoints.Count > 0)
        {
            // After Sort the list runs from highest to lowest score, so the last element is the
            // lowest-scoring node.
            NavigationNode current = waypoints[waypoints.Count - 1];
            if (!breadCrumbs.Contains(current.Current))
                breadCrumbs.Add(current.Current);
            waypoints.Remove(current);
            if (current.Distance < actor.ShootRange && current.Distance > actor.MinShootRange && current.HasLoS && current.AimAngle <= actor.WeaponController.MaxAimAngle && current.AimAngle >= actor.WeaponController.MinAimAngle && !takenWaypoints.Contains(current.Current))
            {
                // Road includes the starting waypoint, so Count - 1 is the number of steps; 5
                // waypoints with MoveSpeed 2 give ceil(4 / 2) = 2 AP.
                int apCount = Mathf.CeilToInt((current.Road.Count - 1f) / actor.MoveSpeed);
                if (apCount <= resultPath && current.Distance < shortestDistance)
                {
                    WaypointName = current.Current.Name;
                    APCount = apCount;
                    FloatOutput = current.AimAngle;
                    resultPath = apCount;
                    shortestDistance = current.Distance;
                }
            }
            for (int i = 0; i < current.Current.Links.Count; i++)
            {
                NavigationMesh2D.Waypoint other = current.Current.Links[i].Other(current.Current);
                if (breadCrumbs.Contains(other))
                    continue;
                // The second argument tells the motion whether the link is traversed toward its
                // SecondPoint, so one-way links are respected.
                if (actor.Motion.CanUseLink(current.Current.Links[i], current.Current.Links[i].SecondPoint == other))
                    waypoints.Add(new NavigationNode(target, current.RaycastOffset, current.Road, other));
            }
            // Re-sorting after every expansion keeps the lowest-scoring open node at the end for
            // the next pop.
            waypoints.Sort();
        }
    }
    
    /// <summary>
    /// A candidate stop holding the route taken to reach it and, computed once in the constructor,
    /// its distance to the target, signed aim angle and line-of-sight result from that stop.
    /// </summary>
    public class NavigationNode : IComparable
    {
        public Vector2 InRangeDestination;
        public List<NavigationMesh2D.Waypoint> Road;
        public Vector2 RaycastOffset;
        public bool HasLoS;
        public float Distance;
        public float AimAngle;
        
        public NavigationNode(Vector2 dest, Vector2 rayOffset, List<NavigationMesh2D.Waypoint> road, NavigationMesh2D.Waypoint current)
        {
            InRangeDestination = dest;
            RaycastOffset = rayOffset;
            // The road is copied, not shared, so sibling nodes expanded from the same parent each
            // extend their own route.
            Road = new List<NavigationMesh2D.Waypoint>();
            if (road != null)
                Road.AddRange(road);
            Road.Add(current);
            Vector2 origin = current.Position + rayOffset;
            Vector2 v = dest - origin;
            // The angle is measured against the horizontal direction facing the target and signed
            // by v.y; v = (-3, 3) gives 45 against Vector2.left, positive because the target is
            // above.
            AimAngle = Vector2.Angle(v, v.x > 0f ? Vector2.right : Vector2.left) * Mathf.Sign(v.y);
            
            RaycastHit2D hit = Physics2D.Linecast(origin, InRangeDestination, (int)MasksHolder.Instance.ArenaVisionBlockingMask);
            // A RaycastHit2D converts to false when the linecast hits nothing on the
            // vision-blocking mask, meaning the view is clear.
            HasLoS = !hit;
            Distance = (origin - InRangeDestination).magnitude;
        }
        
        public NavigationMesh2D.Waypoint Current { get { return Road.Count > 0 ? Road[Road.Count - 1] : null; } }
        
        /// <summary>
        /// Orders by descending score, where score is distance plus 5 when line of sight exists; a
        /// node at distance 8 with LoS scores 13 and sorts ahead of one at distance 10 without LoS,
        /// which scores 10.
        /// </summary>
        public int CompareTo(object obj)
        {
            NavigationNode other = obj as NavigationNode;
            float thisDistance = Distance + (HasLoS ? 5f : 0f);
            float otherDistance = other.Distance + (other.HasLoS ? 5f : 0f);
            if (thisDistance > otherDistance)
                return -1;
            if (Mathf.Approximately(thisDistance, otherDistance))
                return 0;
            return 1;
        }
    }
    
    /// <summary>
    /// Filters every nav-mesh point by range, free status and signed aim angle, keeps those
    /// reachable within the budget by path price and with line of sight, and picks one at random.
    /// Points found along each tested path that also qualify are added too, so later candidates
    /// already collected are skipped without another A* run. FloatOutput receives the unsigned aim
    /// angle.
    /// </summary>
    public void GetRandomPointInRange(EnemyActor act, Vector2 target)
    {
        List<NavigationMesh2D.Waypoint> blockedWaypoints = act.BattleArena.GetTakenWaypoints(act);
        List<NavigationMesh2D.Waypoint> inRangeWaypoints = new List<NavigationMesh2D.Waypoint>();
        Vector2 rayOffset = act.WeaponController.HipBone.position;
        rayOffset.y = act.WeaponController.StraightAimBone.position.y;
        rayOffset -= act.CurrentWaypoint.Position;
        for (int i = 0; i < act.BattleArena.NavMesh.NavMeshPoints.Count; i++)
        {
            Vector2 origin = act.BattleArena.NavMesh.NavMeshPoints[i].Position + rayOffset;
            Vector2 v = target - origin;
            float dist = v.magnitude;
            float angle = Vector2.Angle(v, v.x > 0f ? Vector2.right : Vector2.left) * Mathf.Sign(v.y);
            if (dist <= act.ShootRange && dist >= act.MinShootRange
                && !blockedWaypoints.Contains(act.BattleArena.NavMesh.NavMeshPoints[i])
                && angle <= act.WeaponController.MaxAimAngle && angle >= act.WeaponController.MinAimAngle)
            {
                inRangeWaypoints.Add(act.BattleArena.NavMesh.NavMeshPoints[i]);
            }
        }
        int maxAPCount = MaxApToUse.Ancestor.Node == null ? 100 : (MaxApToUse.Ancestor.Node as IVariableOutput).GetInt(MaxApToUse.Ancestor.Index, act);
        maxAPCount *= act.MoveSpeed;
        List<NavigationMesh2D.Waypoint> reachableInRangeWaypoints = new List<NavigationMesh2D.Waypoint>();
        for (int i = 0; i < inRangeWaypoints.Count; i++)
        {
            if (reachableInRangeWaypoints.Contains(inRangeWaypoints[i]))
                continue;
            List<NavigationMesh2D.Waypoint> path = act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, inRangeWaypoints[i].Position, act.Motion, blockedWaypoints, act.BattleArena.GetBlockingWaypoints(act), NavigationMesh2D.WaypointType.Regular);
            if (path == null || path.Count == 0)
                continue;
            // The budget is compared against the path price, which accounts for active slows,
            // rather than the raw waypoint count.
            int price = act.BattleArena.NavMesh.CalculatePriceForPath(act.CurrentWaypoint, path, act.BattleArena.SlowControl.ActiveSlows);
            if (price <= maxAPCount)
            {
                Vector2 origin = inRangeWaypoints[i].Position + rayOffset;
                Vector2 v = target - origin;
                RaycastHit2D hit = Physics2D.Linecast(origin, target, (int)MasksHolder.Instance.ArenaVisionBlockingMask);
                if (!hit)
                {
                    // This second angle check uses the unsigned angle with strict bounds, unlike
                    // the signed, inclusive check in the first filter.
                    float angle = Vector2.Angle(v, v.x > 0f ? Vector2.right : Vector2.left);
                    if (angle > act.WeaponController.MinAimAngle && angle < act.WeaponController.MaxAimAngle)
                        reachableInRangeWaypoints.Add(inRangeWaypoints[i]);
                    // Intermediate path points are only added if they passed the first filter and
                    // are not already collected, then must pass the same line-of-sight and angle
                    // test.
                    for (int j = path.Count - 2; j >= 0; j--)
                    {
                        if (!inRangeWaypoints.Contains(path[j]))
                            continue;
                        if (reachableInRangeWaypoints.Contains(path[j]))
                            continue;
                        origin = path[j].Position + rayOffset;
                        v = target - origin;
                        angle = Vector2.Angle(v, v.x > 0f ? Vector2.right : Vector2.left);
                        hit = Physics2D.Linecast(origin, target, (int)MasksHolder.Instance.ArenaVisionBlockingMask);
                        if (!hit && angle > act.WeaponController.MinAimAngle && angle < act.WeaponController.MaxAimAngle)
                            reachableInRangeWaypoints.Add(path[j]);
                    }
                }
            }
        }
        // Random.Range with integers excludes the upper bound, so the index is valid whenever the
        // list is non-empty; with an empty list it returns 0 and the else branch runs.
        int randIndex = UnityEngine.Random.Range(0, reachableInRangeWaypoints.Count);
        if (reachableInRangeWaypoints.Count > 0)
        {
            WaypointName = reachableInRangeWaypoints[randIndex].Name;
            // The chosen path is recomputed to price it, so APCount comes from the same price
            // formula as the filter: a price of 7 with MoveSpeed 2 gives ceil(3.5) = 4 AP.
            List<NavigationMesh2D.Waypoint> chosenPath = act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, reachableInRangeWaypoints[randIndex].Position, act.Motion, blockedWaypoints, act.BattleArena.GetBlockingWaypoints(act), NavigationMesh2D.WaypointType.Regular);
            APCount = (chosenPath == null || chosenPath.Count == 0) ? 0 : Mathf.CeilToInt((float)act.BattleArena.NavMesh.CalculatePriceForPath(act.CurrentWaypoint, chosenPath, act.BattleArena.SlowControl.ActiveSlows) / act.MoveSpeed);
            Vector2 v = target - (reachableInRangeWaypoints[randIndex].Position + rayOffset);
            FloatOutput = Vector2.Angle(v, v.x > 0f ? Vector2.right : Vector2.left);
        }
        else
        {
            WaypointName = string.Empty;
            FloatOutput = 0;
            APCount = 0;
        }
    }

    /// <summary>
    /// Pairs a waypoint with its distance to the target; the comparison sorts ascending by
    /// distance, treating nearly equal floats as equal.
    /// </summary>
    public class WaypointDistance : IComparable<WaypointDistance>
    {
        public float Distance;
        public NavigationMesh2D.Waypoint Way;

        public WaypointDistance(float dist, NavigationMesh2D.Waypoint way)
        {
            Distance = dist;
            Way = way;
        }

        public int CompareTo(WaypointDistance other)
        {
            if (Distance < other.Distance)
                return -1;
            if (Mathf.Approximately(Distance, other.Distance))
                return 0;
            return 1;
        }
    }

    /// <summary>
    /// Tries in-range waypoints from furthest to nearest and takes the first with a clear raycast
    /// to the target, a path from the current waypoint and, when a budget is linked, a path that
    /// fits it.
    /// </summary>
    public void FurthestWithinRange(EnemyActor act, Vector2 target)
    {
        List<WaypointDistance> allInRangeWaypoints = new List<WaypointDistance>();
        // -1 marks that no waypoint was accepted; it stays so when no candidate passes every
        // check.
        APCount = -1;
        Vector2 rayOffset = act.WeaponController.HipBone.position;
        rayOffset.y = act.WeaponController.StraightAimBone.position.y;
        rayOffset -= act.CurrentWaypoint.Position;
        int maxAPCount = MaxApToUse.Ancestor.Node != null ? (MaxApToUse.Ancestor.Node as IVariableOutput).GetInt(MaxApToUse.Ancestor.Index, act) : -1;
        // An unlinked input yields -1 and a linked value of 0 or less also disables the budget
        // check; otherwise 3 AP with MoveSpeed 2 allows paths of up to 6 waypoints.
        bool checkForAPCount = maxAPCount > 0;
        maxAPCount *= act.MoveSpeed;
        for (int i = 0; i < act.BattleArena.NavMesh.NavMeshPoints.Count; i++)
        {
            float dist = (target - (act.BattleArena.NavMesh.NavMeshPoints[i].Position + rayOffset)).magnitude;
            if (dist < act.ShootRange && dist > act.MinShootRange)
                allInRangeWaypoints.Add(new WaypointDistance(dist, act.BattleArena.NavMesh.NavMeshPoints[i]));
        }
        allInRangeWaypoints.Sort();
        // Sort gives nearest first, so reversing puts the furthest in-range waypoint at the front.
        allInRangeWaypoints.Reverse();
        List<NavigationMesh2D.Waypoint> takenWaypoints = act.BattleArena.GetTakenWaypoints(act);
        List<NavigationMesh2D.Waypoint> blockingWaypoints = act.BattleArena.GetBlockingWaypoints(act);
        for (int i = 0; i < allInRangeWaypoints.Count; i++)
        {
            Vector2 origin = allInRangeWaypoints[i].Way.Position + rayOffset;
            Vector2 direction = target - origin;
            // The ray length is the distance to the target, so only obstacles between the stop and
            // the target count.
            RaycastHit2D hit = Physics2D.Raycast(origin, direction, direction.magnitude, (int)MasksHolder.Instance.ArenaVisionBlockingMask);
            if (!hit)
            {
                List<NavigationMesh2D.Waypoint> path = act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, allInRangeWaypoints[i].Way.Position, act.Motion, takenWaypoints, blockingWaypoints, NavigationMesh2D.WaypointType.Regular);
                if (path == null || path.Count == 0)
                {
                    WaypointName = string.Empty;
                    FloatOutput = 0;
                    continue;
                }
                if (checkForAPCount)
                {
                    if (path.Count > maxAPCount)
                        continue;
                    // AP here is rounded down from the path's waypoint count, unlike the rounding
                    // up in the other searches.
                    APCount = Mathf.FloorToInt(path.Count / act.MoveSpeed);
                }
                else
                    APCount = Mathf.FloorToInt(path.Count / act.MoveSpeed);
                WaypointName = allInRangeWaypoints[i].Way.Name;
                FloatOutput = Vector2.Angle(direction, direction.x > 0f ? Vector2.right : Vector2.left);
                break;
            }
        }
    }
    
    /// <summary>
    /// Restores the fixed knob types after loading, since DeserializeClass only copies saved types
    /// for inputs that were connected.
    /// </summary>
    public override void FixVariableTypes()
    {
        base.FixVariableTypes();
        PlayerObjectInput.Type = VarTypes.GameObject;
        WaypointOutput.Type = VarTypes.String;
        APOutput.Type = VarTypes.Int;
        AngleOutput.Type = VarTypes.Float;
    }
    
    public bool GetBool(int index, EnemyActor actor)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Index 2 is the angle output; each call re-runs the full search, so pulling several outputs
    /// evaluates several times, and in random mode each call draws anew. Any other index returns 1.
    /// </summary>
    public float GetFloat(int index, EnemyActor actor)
    {
        // Records this node as used on each pull, before the index is checked.
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (index == 2)
        {
            Evaluate(actor);
            return FloatOutput;
        }
        return 1f;
    }

    /// <summary>
    /// Index 1 is the AP output; other indices return 0.
    /// </summary>
    public int GetInt(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (index == 1)
        {
            Evaluate(actor);
            return APCount;
        }
        return 0;
    }

    public GameObject GetObject(int index, EnemyActor actor)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Index 0 is the waypoint output; other indices return an empty string.
    /// </summary>
    public string GetString(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (index == 0)
        {
            Evaluate(actor);
            return WaypointName;
        }
        return string.Empty;
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Receiving a GameObject triggers a fresh evaluation and pushes all three outputs onward; ind
    /// and inp are not read, because Evaluate pulls the target from the linked ancestor itself.
    /// </summary>
    public void SetInput(int ind, GameObject inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        Evaluate(act);
        for (int i = 0; i < WaypointOutput.Successors.Count; i++)
        {
            (WaypointOutput.Successors[i].Node as IVariableInput).SetInput(WaypointOutput.Successors[i].Index, WaypointName, act);
        }
        for (int i = 0; i < APOutput.Successors.Count; i++)
        {
            (APOutput.Successors[i].Node as IVariableInput).SetInput(APOutput.Successors[i].Index, APCount, act);
        }
        for (int i = 0; i < AngleOutput.Successors.Count; i++)
        {
            (AngleOutput.Successors[i].Node as IVariableInput).SetInput(AngleOutput.Successors[i].Index, FloatOutput, act);
        }
    }

    public void SetInput(int ind, float inp, EnemyActor act)
    {
        throw new NotSupportedException();
    }

    public void SetInput(int ind, string inp, EnemyActor act)
    {
        throw new NotSupportedException();
    }

    public void SetInput(int ind, Vector2 inp, EnemyActor act)
    {
        throw new NotSupportedException();
    }

    public void SetInput(int ind, int inp, EnemyActor act)
    {
        throw new NotSupportedException();
    }

    public void SetInput(int ind, bool inp, EnemyActor act)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Values are persisted as ints through SelectedPopup, so their order must stay stable for
    /// saved trees to load with the same mode.
    /// </summary>
    public enum SearchType
    {
        ClosestWithMinAP, RandomPointInRange, FurthestInRangeAndLoS, ClosestWithGivenAP
    }
}
