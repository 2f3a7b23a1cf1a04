/*
 * Scores every actor in the battle arena from one enemy's point of view, picks the highest-scoring
 * one as the target and exposes what it learned as seven typed outputs of a node in a
 * behaviour-tree graph editor. The editor side finds which knob a mouse position hits, links and
 * unlinks knobs with other nodes, and turns those links into serialized indices and back. At run
 * time GetInstructions evaluates the node, pushes each result into every linked input through
 * SetVariables, then gathers instructions from the flow successors. The Get methods re-run the
 * evaluation on each call and return one result chosen by output index, so output order must stay
 * the same across the click checks, VariableOutputs, serialization and the getters.
 */
using System.Collections.Generic;
using UnityEngine;
using static NodeBase;

public class SensePlayerNode : NodeBase, IFlowInput, IFlowOutput, IVariableOutput
{
    /// <summary>
    /// Result of NextRayInfo: the first counted collider along the sight ray and its distance, or a
    /// null collider with distance 100 when nothing is counted.
    /// </summary>
    public class RayHitInfo
    {
        public Collider2D Col;
        public float Dist;
    }
    public InputFlowKnob FlowInput;
    public OutputFlowKnob FlowOutput;
    public OutputVariableKnob PlayerOutput;
    public OutputVariableKnob CoverDirectionOutput;
    public OutputVariableKnob AimAngleOutput;
    public OutputVariableKnob DistanceOutput;
    public OutputVariableKnob LoSOutput;
    public OutputVariableKnob OtherCoverWaypointOutput;
    public OutputVariableKnob AimVectorOutput;

    /// <summary>
    /// Results of the most recent EvaluateNode call; SetVariables and the Get methods read them, so
    /// they keep the previous target's values until the next evaluation.
    /// </summary>
    public GameObject PlayerObject;
    public Vector2 CoverDirectionVec;
    public Vector2 AimVector;
    public float AimAngleVal;
    public float DistanceVal;
    public bool LoS;
    /// <summary>
    /// Name of the free waypoint on the other side of the target's cover, or empty when there is
    /// none.
    /// </summary>
    public string OtherCoverWaypoint;

    public SensePlayerNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D flowTex,
                          Texture2D varTex, int id) : base(tree, id)
    {
        NodeName = "Sense Player Node";
        WindowSize = new Rect(pos, new Vector2(280, 170));

        VarKnobTexture = varTex;
        FlowKnobTexture = flowTex;

        FlowInput = new InputFlowKnob();
        FlowOutput = new OutputFlowKnob();
        PlayerOutput = new OutputVariableKnob();
        CoverDirectionOutput = new OutputVariableKnob();
        AimAngleOutput = new OutputVariableKnob();
        DistanceOutput = new OutputVariableKnob();
        LoSOutput = new OutputVariableKnob();
        OtherCoverWaypointOutput = new OutputVariableKnob();
        AimVectorOutput = new OutputVariableKnob();

        // -1 means no knob is selected; the click checks set it to the index of the knob hit.
        ClickIndex = -1;
        // These types match the value each Get method returns for the same index and are set again
        // in FixVariableTypes.
        PlayerOutput.Type = VarTypes.GameObject;
        CoverDirectionOutput.Type = VarTypes.Vector;
        AimAngleOutput.Type = VarTypes.Float;
        DistanceOutput.Type = VarTypes.Float;
        LoSOutput.Type = VarTypes.Bool;
        OtherCoverWaypointOutput.Type = VarTypes.String;
        AimVectorOutput.Type = VarTypes.Vector;
        OtherCoverWaypoint = string.Empty;
    }

    #region NodeBase Virtuals
    public Texture2D VarKnobTexture { get; set; }
    public Texture2D FlowKnobTexture { get; set; }

    public InputFlowKnob InputFlow { get { return FlowInput; } }
    public OutputFlowKnob[] OutputFlow { get { return new OutputFlowKnob[1] { FlowOutput }; } }
    /// <summary>
    /// Builds a new array on each access; the order (player, cover direction, aim angle, distance,
    /// line of sight, other cover waypoint, aim vector) gives the indices 0 to 6 used by the click
    /// checks, serialization, InputType and the Get methods.
    /// </summary>
    public OutputVariableKnob[] VariableOutputs { get 
        { return new OutputVariableKnob[7] { PlayerOutput, CoverDirectionOutput, AimAngleOutput, 
                                             DistanceOutput, LoSOutput, OtherCoverWaypointOutput, 
                                             AimVectorOutput }; } }
    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Knob areas are stored relative to the window, so the mouse position is shifted by the
        // window origin first; e.g. a click at (150, 90) on a window at (100, 50) tests the local
        // point (50, 40).
        Vector2 localpos = mousePos;
        localpos.x -= WindowSize.x;
        localpos.y -= WindowSize.y;
        if (FlowInput.InteractArea.Contains(localpos)) { ClickType = ClickedKnobType.InputFlow; ClickIndex = 0; return true; }
        return false;
    }
    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 localpos = mousePos;
        localpos.x -= WindowSize.x;
        localpos.y -= WindowSize.y;
        // Knobs are tested in order and the first hit wins, so where areas overlap the flow output
        // takes precedence over the variable outputs.
        if (FlowOutput.InteractArea.Contains(localpos)) { ClickType = ClickedKnobType.OutputFlow; ClickIndex = 0; return true; }
        if (PlayerOutput.InteractArea.Contains(localpos)) { ClickType = ClickedKnobType.OutputVariable; ClickIndex = 0; return true; }
        if (CoverDirectionOutput.InteractArea.Contains(localpos)) { ClickType = ClickedKnobType.OutputVariable; ClickIndex = 1; return true; }
        if (AimAngleOutput.InteractArea.Contains(localpos)) { ClickType = ClickedKnobType.OutputVariable; ClickIndex = 2; return true; }
        if (DistanceOutput.InteractArea.Contains(localpos)) { ClickType = ClickedKnobType.OutputVariable; ClickIndex = 3; return true; }
        if (LoSOutput.InteractArea.Contains(localpos)) { ClickType = ClickedKnobType.OutputVariable; ClickIndex = 4; return true; }
        if (OtherCoverWaypointOutput.InteractArea.Contains(localpos)) { ClickType = ClickedKnobType.OutputVariable; ClickIndex = 5; return true; }
        if (AimVectorOutput.InteractArea.Contains(localpos)) { ClickType = ClickedKnobType.OutputVariable; ClickIndex = 6; return true; }
        return false;
    }
    /// <summary>
    /// Completes a link between the knob this node has selected and the knob selected on node; a
    /// link is made only when the other side's knob kind is the opposite of this one, otherwise
    /// nothing changes.
    /// </summary>
    public override void AssignNode(NodeBase node)
    {
        switch (ClickType)
        {
            case ClickedKnobType.InputFlow:
                if (node.ClickType != ClickedKnobType.OutputFlow) { return; }
                // A flow input has a single ancestor, so an existing link is removed first, which
                // also asks the old ancestor to drop this node from its successors.
                if (FlowInput.Ancestor.Node != null)
                {
                    RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
                }
                FlowInput.Ancestor = new ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
                // Calls back into node while this node's ClickType is still InputFlow, so node can
                // record this node on its own side of the link.
                node.AssignNode(this);
                break;
            case ClickedKnobType.OutputVariable:
                if (node.ClickType != ClickedKnobType.InputVariable) { return; }
                // No duplicate check is made: linking the same pair twice adds a second entry,
                // which then receives every value twice in SetVariables.
                VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));
                break;
            case ClickedKnobType.OutputFlow:
                if (node.ClickType != ClickedKnobType.InputFlow) { return; }
                FlowOutput.Successors.Add(new ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));
                break;
        }
    }
    /// <summary>
    /// Removes the link described by info on this node and returns the removed entry, or
    /// ConnectionInfo.zero when nothing matched. For outputs, info.Node names the linked node and
    /// auxInfo.Index the input index on that node.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo ret = ConnectionInfo.zero;
        switch (info.ConnectionType)
        {
            case ClickedKnobType.InputFlow:
                if (FlowInput.Ancestor.Node == null) { return ret; }
                // The ancestor is told to remove its successor entry for this node; passing info
                // as auxInfo supplies the input index it must match.
                FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
                ret = FlowInput.Ancestor;
                FlowInput.Ancestor.Node = null;
                break;
            case ClickedKnobType.OutputFlow:
                for (int i = 0; i < FlowOutput.Successors.Count; i++)
                {
                    if (FlowOutput.Successors[i].Node == info.Node)
                    {
                        if (FlowOutput.Successors[i].Index == auxInfo.Index)
                        {
                            ret = FlowOutput.Successors[i];
                            FlowOutput.Successors.RemoveAt(i);
                            // Steps back after RemoveAt so the element shifted into slot i is also
                            // checked; every matching entry is removed and the last one is
                            // returned.
                            i--;
                        }
                    }
                }
                break;
            case ClickedKnobType.OutputVariable:
                // info.Index picks the output, 0 to 6, in VariableOutputs order.
                for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++)
                {
                    if (VariableOutputs[info.Index].Successors[i].Node == info.Node)
                    {
                        if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index)
                        {
                            ret = VariableOutputs[info.Index].Successors[i];
                            VariableOutputs[info.Index].Successors.RemoveAt(i);
                            i--;
                        }
                    }
                }
                break;
        }
        return ret;
    }
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputFlow) { return TransformToGlobal(FlowInput.InteractArea); }
        if (type == ClickedKnobType.OutputFlow) { return TransformToGlobal(FlowOutput.InteractArea); }
        if (type == ClickedKnobType.OutputVariable) { return TransformToGlobal(VariableOutputs[ind].InteractArea); }
        // This node has no variable inputs, so any other kind falls through to the base class.
        return base.GetHandleRect(type, ind);
    }
    public override VarTypes InputType(ConnectionInfo info)
    {
        // Reports the type of the output at info.Index; an index outside 0 to 6 throws.
        return VariableOutputs[info.Index].Type;
    }
    public override void DisconnectAll()
    {
        if (FlowInput.Ancestor.Node != null)
        {
            // Only the connection kind is read in the InputFlow branch of RemoveConnection, so the
            // null node here is not used.
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);
        }
        if (FlowOutput.Successors.Count > 0)
        {
            // Walks from the end so that if the successor's removal calls back into this node and
            // shrinks the list, the entries still to visit keep their positions.
            for (int i = FlowOutput.Successors.Count - 1; i >= 0; i--)
            {
                ConnectionInfo target = FlowOutput.Successors[i];
                target.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, target.Index, null), ConnectionInfo.zero);
            }
        }
        for (int ind = 0; ind < VariableOutputs.Length; ind++)
        {
            if (VariableOutputs[ind].Successors.Count > 0)
            {
                for (int i = VariableOutputs[ind].Successors.Count - 1; i >= 0; i--)
                {
                    ConnectionInfo target = VariableOutputs[ind].Successors[i];
                    target.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, target.Index, null), ConnectionInfo.zero);
                }
            }
        }
    }
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized data = base.SerializeNode();

        // Connections are stored as the linked node's SerializationIndex, so every linked node
        // must have its index assigned before this runs.
        data.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        // A flow input stores at most one entry, its ancestor, and none when unlinked.
        if (FlowInput.Ancestor.Node != null)
        {
            data.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, 
                                                                                                    FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        }
        data.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        data.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(FlowOutput.InteractArea, VarTypes.Void);
        for (int i = 0; i < FlowOutput.Successors.Count; i++)
        {
            data.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowOutput.Successors[i].Node.SerializationIndex,
                                                                                                        FlowOutput.Successors[i].ConnectionType, FlowOutput.Successors[i].Index));
        }

        data.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
        for (int ind  = 0; ind < VariableOutputs.Length; ind++)
        {
            data.VariableOutputs[ind] = new BehaviourTreeScriptableObject.IO_Serialized(VariableOutputs[ind].InteractArea, VariableOutputs[ind].Type);
            for (int i = 0; i < VariableOutputs[ind].Successors.Count; i++)
            {
                data.VariableOutputs[ind].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VariableOutputs[ind].Successors[i].Node.SerializationIndex,
                                                                                                        VariableOutputs[ind].Successors[i].ConnectionType, VariableOutputs[ind].Successors[i].Index));
            }
        }

        data.ClassType = 9;

        return data;
    }
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        // Node ids are looked up as positions in nodes, so the list must already hold every node
        // of the tree, in serialization-index order, before any node is deserialized.
        base.DeserializeClass(data, nodes);

        FlowInput.InteractArea = data.FlowInput.InteractArea;
        // Only the first stored index is used, matching the single ancestor written by
        // SerializeNode.
        if (data.FlowInput.NodeIndices.Count > 0)
        {
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
        }
        FlowOutput.InteractArea = data.FlowOutputs[0].InteractArea;
        // Entries are appended to the existing lists, so this expects a freshly constructed node
        // with no links.
        for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
        {
            FlowOutput.Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[i].ConnectionType,
                                                        data.FlowOutputs[0].NodeIndices[i].Index,
                                                        nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
        }
        // The stored array must have at most seven entries, as SerializeNode writes, or
        // VariableOutputs[ind] throws.
        for (int ind = 0; ind < data.VariableOutputs.Length; ind++)
        {
            VariableOutputs[ind].InteractArea = data.VariableOutputs[ind].InteractArea;
            for (int i = 0; i < data.VariableOutputs[ind].NodeIndices.Count; i++)
            {
                VariableOutputs[ind].Successors.Add(new ConnectionInfo(data.VariableOutputs[ind].NodeIndices[i].ConnectionType, 
                                                                        data.VariableOutputs[ind].NodeIndices[i].Index,
                                                                        nodes[data.VariableOutputs[ind].NodeIndices[i].NodeId]));
            }
        }
    }
    #endregion
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> ret = base.GetInstructions(actor);
        // Evaluates without recording variable state and pushes the results into linked inputs
        // before the successors are walked, so their instructions are built from this evaluation's
        // values.
        EvaluateNode(actor, false);
        if (FlowOutput.Successors.Count > 0)
        {
            for (int i = 0; i < FlowOutput.Successors.Count; i++)
            {
                // Successor lists are concatenated in link order; null or empty lists are skipped.
                var list = FlowOutput.Successors[i].Node.GetInstructions(actor);
                if (list != null && list.Count > 0)
                {
                    ret.AddRange(list);
                }
            }
        }
        return ret;
    }
    public override void FixVariableTypes()
    {
        base.FixVariableTypes();
        // Reapplies the fixed output types the constructor sets.
        PlayerOutput.Type = VarTypes.GameObject;
        CoverDirectionOutput.Type = VarTypes.Vector;
        AimAngleOutput.Type = VarTypes.Float;
        DistanceOutput.Type = VarTypes.Float;
        LoSOutput.Type = VarTypes.Bool;
        OtherCoverWaypointOutput.Type = VarTypes.String;
        AimVectorOutput.Type = VarTypes.Vector;
    }

    public void EvaluateNode(EnemyActor actor, bool record = true)
    {
        // Variable state is recorded only when record is true; GetInstructions passes false and
        // the Get methods use the default true.
        if (record) { ParentTree.RecordVariableState(SerializationIndex, actor); }
        float range = actor.ShootRange;
        // A candidate must score above -10 to be chosen, so a far target can be ignored: at
        // distance 440 with no line of sight and no path the score is 0 + (100 - 110) - 5 = -15,
        // and with a path -10, still not enough.
        float bestValue = -10;
        Actor bestTarget = null;
        LoS = false;
        // A target passes when its affiliation value shares a bit with this mask; e.g. an
        // affiliation of 1 gives 14, which excludes value 1 and admits 2, 4 and 8.
        int searchMask = 15 - (int)actor.Affiliation;
        Vector2 bestArcVec = Vector2.zero;
        for (int ind = 0; ind < actor.BattleArena.ActorManager.Actors.Count; ind++)
        {
            Actor target = actor.BattleArena.ActorManager[ind];
            if ((searchMask & (int)target.Affiliation) == 0) { continue; }
            if (!target.Alive || target.NotTargetable) { continue; }
            float localVal = 0;
            bool ownLoS = false;
            // The sight origin takes x and z from the hip bone and height from the straight-aim
            // bone; e.g. hip at (2.3, 1.0) and aim bone height 1.4 give an origin of (2.3, 1.4),
            // the same point NextRayInfo casts from.
            Vector3 offsetVec = actor.WeaponController.HipBone.position;
            offsetVec.y = actor.WeaponController.StraightAimBone.position.y;
            offsetVec -= actor.transform.position;
            Vector2 virtualArcVec = (Vector2)(target.transform.position + (Vector3)target.TargetOffset 
                                        - (actor.transform.position + offsetVec));
            RayHitInfo hitinfo = NextRayInfo(actor, target);
            // NextRayInfo reports 100 when nothing is counted and at most the 70-unit cast length
            // otherwise, so line of sight needs a target nearer than the first counted collider
            // and never counts beyond 100 units.
            if (hitinfo.Dist > virtualArcVec.magnitude)
            {
                ownLoS = true; localVal += 4;
            }
            // Score: +4 for line of sight, +100 inside the target's DrawsAttention radius, plus
            // range left over, plus 100 minus distance/4 rounded, -5 with no path. E.g. range 10,
            // distance 8, clear sight, outside the radius, with a path: 4 + 2 + 98 = 104.
            if (virtualArcVec.magnitude < target.DrawsAttention) { localVal += 100; }
            float distVal = range - virtualArcVec.magnitude;
            localVal += distVal < 0 ? 0 : distVal;
            localVal += 100 - Mathf.RoundToInt(virtualArcVec.magnitude / 4);
            // A path is searched for every candidate, between the two actors' current waypoints.
            var path = actor.BattleArena.NavMesh.AStar(actor.CurrentWaypoint.Position, target.CurrentWaypoint.Position, actor.Motion);
            if (path == null || path.Count == 0)
            {
                localVal -= 5;
            }
            // Strict comparison keeps the earlier actor in the list on a tie.
            if (localVal > bestValue)
            {
                bestTarget = target; LoS = ownLoS; bestArcVec = virtualArcVec; bestValue = localVal;
            }
        }
        // If no actor passes the mask and alive checks, bestTarget stays null. The outputs are
        // then a null player object with no cover and zero vectors.
        PlayerObject = bestTarget != null ? bestTarget.gameObject : null;
        DistanceVal = bestArcVec.magnitude;
        AimVector = bestArcVec;
        // The angle is measured from the horizontal on the side the vector points to, so it lies
        // between 0 and 90 degrees; e.g. (3, 4) and (-3, 4) both give about 53.13, and x = 0 is
        // measured against left, giving 90 for (0, 5).
        AimAngleVal = bestArcVec.x > 0 ? Vector2.Angle(bestArcVec, Vector2.right) : Vector2.Angle(bestArcVec, Vector2.left);
        if (bestTarget != null && bestTarget.ActiveCover != null)
        {
            Vector2 coverVec = (Vector2)(bestTarget.ActiveCover.transform.position - bestTarget.transform.position);
            // Only the horizontal side of the cover relative to the target is kept; a cover
            // straight above or below (x = 0) counts as left.
            CoverDirectionVec = coverVec.x > 0 ? Vector2.right : Vector2.left;
            TBCoverSystemHub targetHub = bestTarget.ActiveCover;
            // This is reset before the checks so that a stale name from an earlier target is not
            // passed on. It is also cleared when the target has no cover.
            OtherCoverWaypoint = string.Empty;
            // A name is given only when the target holds one side of its cover hub and the other
            // side has a waypoint and no inhabitant.
            if (targetHub.LeftInhabitant == bestTarget
                && targetHub.RightWaypoint != null && targetHub.RightInhabitant == null)
            {
                OtherCoverWaypoint = targetHub.RightWaypoint.Name;
            }
            else if (targetHub.RightInhabitant == bestTarget
                     && targetHub.LeftWaypoint != null && targetHub.LeftInhabitant == null)
            {
                OtherCoverWaypoint = targetHub.LeftWaypoint.Name;
            }
        }
        else
        {
            CoverDirectionVec = Vector2.zero;
            OtherCoverWaypoint = string.Empty;
        }
        // Pushes the new values to linked inputs on every evaluation, including those started by a
        // Get method.
        SetVariables(actor);
    }
    /// <summary>
    /// Each successor of a variable output must implement IVariableInput, or the cast throws; the
    /// value sent is the field stored by the last EvaluateNode.
    /// </summary>
    public void SetVariables(EnemyActor actor)
    {
        for (int i = 0; i < PlayerOutput.Successors.Count; i++)
        {
            ((IVariableInput)PlayerOutput.Successors[i].Node).SetInput(PlayerOutput.Successors[i].Index, PlayerObject, actor);
        }
        for (int i = 0; i < CoverDirectionOutput.Successors.Count; i++)
        {
            ((IVariableInput)CoverDirectionOutput.Successors[i].Node).SetInput(CoverDirectionOutput.Successors[i].Index, CoverDirectionVec, actor);
        }
        for (int i = 0; i < AimAngleOutput.Successors.Count; i++)
        {
            ((IVariableInput)AimAngleOutput.Successors[i].Node).SetInput(AimAngleOutput.Successors[i].Index, AimAngleVal, actor);
        }
        for (int i = 0; i < DistanceOutput.Successors.Count; i++)
        {
            ((IVariableInput)DistanceOutput.Successors[i].Node).SetInput(DistanceOutput.Successors[i].Index, DistanceVal, actor);
        }
        for (int i = 0; i < LoSOutput.Successors.Count; i++)
        {
            ((IVariableInput)LoSOutput.Successors[i].Node).SetInput(LoSOutput.Successors[i].Index, LoS, actor);
        }
        for (int i = 0; i < OtherCoverWaypointOutput.Successors.Count; i++)
        {
            ((IVariableInput)OtherCoverWaypointOutput.Successors[i].Node).SetInput(OtherCoverWaypointOutput.Successors[i].Index, OtherCoverWaypoint, actor);
        }
        for (int i = 0; i < AimVectorOutput.Successors.Count; i++)
        {
            ((IVariableInput)AimVectorOutput.Successors[i].Node).SetInput(AimVectorOutput.Successors[i].Index, AimVector, actor);
        }
    }

    /// <summary>
    /// Casts a ray of length 70 against ArenaVisionBlockingMask from the same sight origin as
    /// EvaluateNode toward the target. Hits on the acting actor's own cover collider are passed
    /// over; with no cover the first returned hit is used.
    /// </summary>
    public RayHitInfo NextRayInfo(EnemyActor act, Actor target)
    {
        Vector3 offsetVec = act.WeaponController.HipBone.position;
        offsetVec.y = act.WeaponController.StraightAimBone.position.y;
        offsetVec -= act.transform.position;
        Vector3 rayStart = act.transform.position + offsetVec;
        Vector2 rayVec = (Vector2)((target.transform.position + (Vector3)act.TargetOffset) - rayStart);
        Collider2D cover = act.ActiveCover != null ? act.ActiveCover.Collider : null;
        RaycastHit2D[] hits = Physics2D.RaycastAll((Vector2)rayStart, rayVec.normalized, 70, MasksHolder.Instance.ArenaVisionBlockingMask);
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                // With a cover set, a hit with a null collider is also passed over.
                if (cover == null || (hits[i].collider != null && hits[i].collider != cover))
                {
                    return new RayHitInfo { Col = hits[i].collider, Dist = hits[i].distance };
                }
            }
        }
        // 100 exceeds the cast length, so EvaluateNode treats it as an unobstructed ray for any
        // target nearer than 100.
        return new RayHitInfo { Col = null, Dist = 100 };
    }

    /// <summary>
    /// Indices follow VariableOutputs; index 4 is the line-of-sight output, and any other index
    /// returns false without evaluating, though the node is still marked as used.
    /// </summary>
    public bool GetBool(int index, EnemyActor actor)
    {
        // Each getter marks this node as used, then runs a full evaluation for a matching index,
        // so reading two outputs evaluates twice and each read pushes values to all linked inputs
        // again.
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (index == 4) { EvaluateNode(actor); return LoS; }
        return false;
    }
    public float GetFloat(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (index == 2) { EvaluateNode(actor); return AimAngleVal; }
        if (index == 3) { EvaluateNode(actor); return DistanceVal; }
        return 0;
    }
    /// <summary>
    /// No output is an int, so this returns 0 and, unlike the other getters, does not mark the node
    /// as used.
    /// </summary>
    public int GetInt(int index, EnemyActor actor)
    {
        return 0;
    }
    public GameObject GetObject(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (index == 0) { EvaluateNode(actor); return PlayerObject; }
        return null;
    }
    public string GetString(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (index == 5) { EvaluateNode(actor); return OtherCoverWaypoint; }
        return string.Empty;
    }
    /// <summary>
    /// Index 1 gives the cover direction and 6 the aim vector; both trigger a fresh evaluation.
    /// </summary>
    public Vector2 GetVector(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (index == 1) { EvaluateNode(actor); return CoverDirectionVec; }
        if (index == 6) { EvaluateNode(actor); return AimVector; }
        return Vector2.zero;
    }
}
