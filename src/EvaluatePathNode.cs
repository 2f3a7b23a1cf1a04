/*
 * Behaviour-tree node that turns a target (a GameObject, a position or a waypoint name) into a
 * navigation-mesh waypoint. It runs the arena's path search from the actor to that waypoint and
 * reports either the last waypoint reachable within an AP budget or the AP the whole path needs.
 * In the editor it links two inputs (target at index 0, AP at index 1) and two outputs (waypoint
 * name at 0, AP count at 1) to other nodes through a two-way handshake in AssignNode and
 * RemoveConnection, and it saves and restores those links by serialization index. At runtime the
 * results are kept in ApCount and AchievableWaypoint. SetInput pushes and GetInstructions evaluate
 * and forward both results to every successor, while GetInt and GetString evaluate on demand and
 * return one of them.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class EvaluatePathNode : NodeBase, IVariableInput, IVariableOutput
{
    /// <summary>
    /// Chosen in the editor and saved as SelectedPopup; it selects which of the two evaluations
    /// Evaluate runs.
    /// </summary>
    public enum EvaluationType
    {
        GetAchievableWaypoint,
        GetApRequiredForPath,
    }

    /// <summary>
    /// Index 0 is TargetInput and index 1 is ApInput, as fixed by VariableInputs; TargetInput's
    /// type changes to match whatever output it is linked to.
    /// </summary>
    public InputVariableKnob TargetInput, ApInput;
    public OutputVariableKnob AchievableOutput, ApOutput;

    /// <summary>
    /// Results of the latest Evaluate call, read by the pushes to successors and returned by GetInt
    /// and GetString; they persist between calls.
    /// </summary>
    public int ApCount;
    public string AchievableWaypoint;

    public Texture2D VarKnobTexture
    {
        get;
        set;
    }

    public EvaluationType EvalType;

    public EvaluatePathNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, int id) : base(tree, id)
    {
        NodeName = "Evaluate Path Node";
        WindowSize = new Rect(pos.x, pos.y, 300.0f, 120.0f);
        
        TargetInput = new InputVariableKnob();
        ApInput = new InputVariableKnob();
        AchievableOutput = new OutputVariableKnob();
        ApOutput = new OutputVariableKnob();
        // The target starts as Void and only gets a concrete type when a source is linked.
        TargetInput.Type = VarTypes.Void;
        ApInput.Type = VarTypes.Int;
        AchievableOutput.Type = VarTypes.String;
        ApOutput.Type = VarTypes.Int;

        // -1 means no knob is selected yet.
        ClickIndex = -1;
        VarKnobTexture = varTex;
    }

    #region Input-Output methods

    /// <summary>
    /// Builds a new array on each access; the element order is the knob index used by clicks,
    /// connections and serialization.
    /// </summary>
    public InputVariableKnob[] VariableInputs
    {
        get
        {
            return new InputVariableKnob[] { TargetInput, ApInput };
        }
    }

    public OutputVariableKnob[] VariableOutputs
    {
        get
        {
            return new OutputVariableKnob[] { AchievableOutput, ApOutput };
        }
    }

    public override bool CheckInputKnobClick(Vector2 mousePos)
    {
        // Knob areas are stored relative to the node window, so the mouse is shifted by the window
        // origin first. The first knob containing the point wins, and its index and kind are
        // stored for the later AssignNode.
        Vector2 loc = mousePos;
        loc.x -= WindowSize.x;
        loc.y -= WindowSize.y;

        for (int i = 0; i < VariableInputs.Length; i++)
        {
            if(VariableInputs[i].InteractArea.Contains(loc))
            {
                ClickIndex = i;
                ClickType = ClickedKnobType.InputVariable;
                return true;
            }
        }

        return false;
    }

    public override bool CheckOutputKnobClick(Vector2 mousePos)
    {
        Vector2 loc = mousePos;
        loc.x -= WindowSize.x;
        loc.y -= WindowSize.y;

        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            if (VariableOutputs[i].InteractArea.Contains(loc))
            {
                ClickIndex = i;
                ClickType = ClickedKnobType.OutputVariable;
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Links this node's selected knob to the knob last clicked on node. The input side checks the
    /// type, replaces any old link, stores the ancestor and then calls node.AssignNode(this) so the
    /// output side appends this node as a successor. That reply depends on this node's ClickType
    /// and ClickIndex still being set.
    /// </summary>
    public override void AssignNode(NodeBase node)
    {
        ConnectionInfo clickedKnob = new ConnectionInfo(node.ClickType, node.ClickIndex, node);

        // InputType on the other node returns the type of its output at the clicked index, or Void
        // when the index is out of range.
        VarTypes clickedType = node.InputType(clickedKnob);

        if (ClickType == ClickedKnobType.InputVariable)
        {
            if (node.ClickType != ClickedKnobType.OutputVariable)
            {
                return;
            }

            if (ClickIndex == 0)
            {
                // The target accepts GameObject, Vector or String sources and takes on the
                // source's type, which later selects how the waypoint is resolved.
                if (clickedType != VarTypes.GameObject && clickedType != VarTypes.Vector && clickedType != VarTypes.String) return;

                // An input holds one ancestor, so an existing link is torn down on both sides
                // before the new one is stored.
                if (TargetInput.Ancestor.Node != null)
                {
                    RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
                }

                TargetInput.Ancestor = clickedKnob;
                TargetInput.Type = clickedType;
                node.AssignNode(this);
            }
            else if (ClickIndex == 1)
            {
                // ApInput is fixed to Int, so only Int outputs link here.
                if (clickedType != ApInput.Type) return;

                if (ApInput.Ancestor.Node != null)
                {
                    RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);
                }

                ApInput.Ancestor = clickedKnob;
                node.AssignNode(this);
            }
        }
        else if (ClickType == ClickedKnobType.OutputVariable)
        {
            // Only the successor is recorded here; the type check and the ancestor side are
            // handled by the input node's own AssignNode.
            if(node.ClickType != ClickedKnobType.InputVariable)
            {
                return;
            }

            VariableOutputs[ClickIndex].Successors.Add(clickedKnob);
        }

    }

    /// <summary>
    /// For an input, info.Index picks the knob, the ancestor is asked to drop its matching
    /// successor, and the old ancestor is returned; info is passed on as auxInfo so the ancestor
    /// can match this node and input index. For an output, info.Node and auxInfo.Index identify the
    /// successors to remove. Returns ConnectionInfo.zero when nothing was linked.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        ConnectionInfo connection = ConnectionInfo.zero;

        if (info.ConnectionType == ClickedKnobType.InputVariable)
        {
            if (VariableInputs[info.Index].Ancestor.Node == null)
            {
                return connection;
            }

            // The ancestor drops its successor entry first; the ancestor is then copied for the
            // return value before its Node is cleared.
            VariableInputs[info.Index].Ancestor.Node.RemoveConnection(new ConnectionInfo(VariableInputs[info.Index].Ancestor.ConnectionType, VariableInputs[info.Index].Ancestor.Index, this), info);
            connection = VariableInputs[info.Index].Ancestor;
            VariableInputs[info.Index].Ancestor.Node = null;

            if (info.Index == 0)
            {
                // The target loses its borrowed type so a new source of any accepted kind can be
                // linked.
                TargetInput.Type = VarTypes.Void;
            }
        }
        else if (info.ConnectionType == ClickedKnobType.OutputVariable)
        {
            for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++)
            {
                if (VariableOutputs[info.Index].Successors[i].Node == info.Node)
                {
                    if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index)
                    {
                        connection = VariableOutputs[info.Index].Successors[i];

                        VariableOutputs[info.Index].Successors.RemoveAt(i);
                        // Stepping back keeps the loop on the element that shifted into position i
                        // after the removal.
                        i--;
                    }
                }
            }
        }

        return connection;
    }

    /// <summary>
    /// Knob areas are node-local; TransformToGlobal maps them out of that space, and other knob
    /// kinds go to the base class.
    /// </summary>
    public override Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        if (type == ClickedKnobType.InputVariable)
        {
            return TransformToGlobal(VariableInputs[ind].InteractArea);
        }
        else if (type == ClickedKnobType.OutputVariable)
        {
            return TransformToGlobal(VariableOutputs[ind].InteractArea);
        }

        return base.GetHandleRect(type, ind);
    }

    /// <summary>
    /// This reports the type of this node's output at info.Index, which other nodes query while
    /// linking; out-of-range indices give Void.
    /// </summary>
    public override VarTypes InputType(ConnectionInfo info)
    {
        if (VariableOutputs.Length > info.Index && info.Index >= 0)
        {
            return VariableOutputs[info.Index].Type;
        }

        return VarTypes.Void;
    }

    /// <summary>
    /// Inputs are cleared through RemoveConnection, which also updates each ancestor.
    /// </summary>
    public override void DisconnectAll()
    {
        for (int i = 0; i < VariableInputs.Length; i++)
        {
            if (VariableInputs[i].Ancestor.Node != null)
            {
                RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, i, this), ConnectionInfo.zero);
            }
        }

        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            if (VariableOutputs[i].Successors.Count > 0)
            {
                // Each successor's RemoveConnection calls back into this node and removes entries
                // from the live list, so the loop walks a copy.
                List<ConnectionInfo> successors = new List<ConnectionInfo>(VariableOutputs[i].Successors);
                for (int k = 0; k < successors.Count; k++)
                {
                    ConnectionInfo temp = successors[k];
                    temp.Node.RemoveConnection(temp, ConnectionInfo.zero);
                }
            }
        }
    }

    #endregion

    #region Serialize-Deserialize

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized res = base.SerializeNode();
        // Each array has exactly two entries, in the same order as VariableInputs and
        // VariableOutputs. Links are stored as the linked node's SerializationIndex plus knob kind
        // and index.
        res.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[] {
            new BehaviourTreeScriptableObject.IO_Serialized(VariableInputs[0].InteractArea, VariableInputs[0].Type ),
            new BehaviourTreeScriptableObject.IO_Serialized(VariableInputs[1].InteractArea, VariableInputs[1].Type ) };
        // An unlinked input keeps an empty NodeIndices list.
        for (int i = 0; i < VariableInputs.Length; i++)
        {
            if (VariableInputs[i].Ancestor.Node != null)
            {
                res.VariableInputs[i].NodeIndices.Add(
                    new BehaviourTreeScriptableObject.Connection_Serialized(VariableInputs[i].Ancestor.Node.SerializationIndex,
                    VariableInputs[i].Ancestor.ConnectionType, VariableInputs[i].Ancestor.Index));
            }
        }

        res.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[] {
            new BehaviourTreeScriptableObject.IO_Serialized(VariableOutputs[0].InteractArea, VariableOutputs[0].Type ),
            new BehaviourTreeScriptableObject.IO_Serialized(VariableOutputs[1].InteractArea, VariableOutputs[1].Type ) };

        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            for (int k = 0; k < VariableOutputs[i].Successors.Count; k++)
            {
                res.VariableOutputs[i].NodeIndices.Add(
                        new BehaviourTreeScriptableObject.Connection_Serialized(VariableOutputs[i].Successors[k].Node.SerializationIndex,
                        VariableOutputs[i].Successors[k].ConnectionType, VariableOutputs[i].Successors[k].Index));
            }
        }

        // EvalType is saved in the generic SelectedPopup slot and read back in DeserializeClass.
        res.SelectedPopup = (int)EvalType;

        res.ClassType = (int)BehaviourTreeScriptableObject.NodeType.EvaluatePathNode;

        return res;
    }

    /// <summary>
    /// nodes must be indexed by SerializationIndex and already hold every node, since links are
    /// resolved by NodeId lookups. Only the first saved link of each input is used. Output links
    /// are appended to the existing Successors, so running this twice would duplicate them.
    /// </summary>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
        base.DeserializeClass(data, nodes);

        for (int i = 0; i < VariableInputs.Length; i++)
        {
            VariableInputs[i].InteractArea = data.VariableInputs[i].InteractArea;
            VariableInputs[i].Type = data.VariableInputs[i].VarType;

            if (data.VariableInputs[i].NodeIndices.Count > 0)
            {
                VariableInputs[i].Ancestor.ConnectionType = data.VariableInputs[i].NodeIndices[0].ConnectionType;
                VariableInputs[i].Ancestor.Index = data.VariableInputs[i].NodeIndices[0].Index;
                VariableInputs[i].Ancestor.Node = nodes[data.VariableInputs[i].NodeIndices[0].NodeId];
            }
        }

        for (int i = 0; i < VariableOutputs.Length; i++)
        {
            VariableOutputs[i].InteractArea = data.VariableOutputs[i].InteractArea;
            VariableOutputs[i].Type = data.VariableOutputs[i].VarType;

            for (int k = 0; k < data.VariableOutputs[i].NodeIndices.Count; k++)
            {
                VariableOutputs[i].Successors.Add(new ConnectionInfo(data.VariableOutputs[i].NodeIndices[k].ConnectionType,
                    data.VariableOutputs[i].NodeIndices[k].Index, nodes[data.VariableOutputs[i].NodeIndices[k].NodeId]));
            }
        }

        EvalType = (EvaluationType)data.SelectedPopup;

    }

    #endregion

    #region Runtime methods

    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> instructions = base.GetInstructions(actor);

        // Without a target there is nothing to path to; the base instructions are returned
        // untouched, as they are on every path through this method.
        if (TargetInput.Ancestor.Node == null)
        {
            Debug.Log("EvaluatePathNode : missing input.");
            return instructions;
        }

        int AP = 10; // 10 is significantly higher than max AP
        // An unlinked AP input keeps that default.
        if (ApInput.Ancestor.Node != null)
        {
            AP = (ApInput.Ancestor.Node as IVariableOutput).GetInt(ApInput.Ancestor.Index, actor);
        }


        NavigationMesh2D.Waypoint way = null;
        // The target's linked type picks the resolution: objects and vectors snap to the closest
        // Regular waypoint, and strings look a waypoint up by name.
        switch (TargetInput.Type)
        {
            case VarTypes.GameObject:
                GameObject obj = (TargetInput.Ancestor.Node as IVariableOutput).GetObject(TargetInput.Ancestor.Index, actor);
                way = actor.BattleArena.NavMesh.GetClosestWaypoint(obj.transform.position, NavigationMesh2D.WaypointType.Regular);
                break;
            case VarTypes.String:
                string str = (TargetInput.Ancestor.Node as IVariableOutput).GetString(TargetInput.Ancestor.Index, actor);
                way = actor.BattleArena.NavMesh.GetWaypointByName(str);
                break;
            case VarTypes.Vector:
                Vector2 vec = (TargetInput.Ancestor.Node as IVariableOutput).GetVector(TargetInput.Ancestor.Index, actor);
                way = actor.BattleArena.NavMesh.GetClosestWaypoint(vec, NavigationMesh2D.WaypointType.Regular);
                break;
        }

        if (way == null)
        {
            Debug.Log("EvaluatePathNode : Waypoint not found.");
            return instructions;
        }

        // Called with record false, so this path records no variable state, unlike the SetInput
        // and getter paths.
        Evaluate(AP, way, actor, false);

        // Both results go to every successor; here the waypoint name is pushed first, whereas the
        // SetInput overloads push ApCount first.
        for (int i = 0; i < AchievableOutput.Successors.Count; i++)
        {
            (AchievableOutput.Successors[i].Node as IVariableInput).SetInput(AchievableOutput.Successors[i].Index, AchievableWaypoint, actor);
        }
        for (int i = 0; i < ApOutput.Successors.Count; i++)
        {
            (ApOutput.Successors[i].Node as IVariableInput).SetInput(ApOutput.Successors[i].Index, ApCount, actor);
        }

        return instructions;
    }

    /// <summary>
    /// Dispatches on EvalType and stores results in ApCount and AchievableWaypoint; inpAp is used
    /// only by the achievable-waypoint mode. When record is true, the tree records this node's
    /// variable state for the actor before evaluating.
    /// </summary>
    public void Evaluate(int inpAp, NavigationMesh2D.Waypoint way, EnemyActor act, bool record = true)
    {
        if (record)
        {
            ParentTree.RecordVariableState(SerializationIndex, act);
        }


        switch (EvalType)
        {
            case EvaluationType.GetAchievableWaypoint:
                EvaluateAchievableWaypoint(inpAp, way, act);
                break;
            case EvaluationType.GetApRequiredForPath:
                EvaluateApRequired(way, act);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Finds a path that avoids the waypoints the arena reports as taken or blocking for act. It
    /// then picks the path step whose PathPrice fits in a budget of inpAp * MoveSpeed and whose end
    /// waypoint is not taken.
    /// </summary>
    public void EvaluateAchievableWaypoint(int inpAp, NavigationMesh2D.Waypoint way, EnemyActor act)
    {
        List<NavigationMesh2D.Waypoint> takenWays = act.BattleArena.GetTakenWaypoints(act);
        var instructions = act.BattleArena.NavMesh.FindPath(act.transform.position, way.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, takenWays, act.BattleArena.GetBlockingWaypoints(act));

        // Results are reset first, so a missing path or a budget no step fits leaves 0 and an
        // empty name.
        ApCount = 0;
        AchievableWaypoint = string.Empty;

        if (instructions == null || instructions.Count == 0)
        {
            return;
        }

        int distance = inpAp * act.MoveSpeed;
        // Scanning from the end returns the latest fitting step rather than the first.
        for (int i = instructions.Count - 1; i >= 0; i--)
        {
            // The link's Direction sign tells which end is reached: positive means SecondPoint,
            // otherwise FirstPoint.
            NavigationMesh2D.Waypoint nextWay = instructions[i].Direction > 0 ? instructions[i].TargetLink.SecondPoint : instructions[i].TargetLink.FirstPoint;
            if (instructions[i].PathPrice <= distance && !takenWays.Contains(nextWay))
            {
                AchievableWaypoint = nextWay.Name;

                // Integer division plus one for any remainder rounds up to whole AP. Example:
                // MoveSpeed 3 and 2 AP give a budget of 6; a step with PathPrice 5 fits, and 5 / 3
                // = 1 plus 1 for the remainder 2 gives ApCount 2.
                ApCount = instructions[i].PathPrice / act.MoveSpeed;

                ApCount += instructions[i].PathPrice % act.MoveSpeed > 0 ? 1 : 0;

                return;
            }
        }
    }

    /// <summary>
    /// Counts the steps of the full path and converts them to AP at MoveSpeed steps per AP,
    /// rounding up. Example: 7 steps where the first ends within 1 unit of the actor count as 6;
    /// with MoveSpeed 4 that is 6 / 4 = 1 plus 1 for the remainder, so 2 AP. On success
    /// AchievableWaypoint is left unchanged.
    /// </summary>
    public void EvaluateApRequired(NavigationMesh2D.Waypoint way, EnemyActor act)
    {
        var instructions = act.BattleArena.NavMesh.FindPath(act.transform.position, way.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act));

        // No path gives 0 AP and an empty name, the same as the achievable mode.
        if (instructions == null || instructions.Count == 0)
        {
            ApCount = 0;
            AchievableWaypoint = string.Empty;

            return;
        }

        int stepCount = instructions.Count;
        // A first step ending less than 1 unit from the actor's position is treated as already
        // done and not counted.
        if ((instructions[0].Destination - (Vector2)act.transform.position).magnitude < 1.0f)
        {
            stepCount--;
        }

        int ap = stepCount / act.MoveSpeed;
        ap += stepCount % act.MoveSpeed > 0 ? 1 : 0;

        ApCount = ap;
    }

    /// <summary>
    /// The fixed knob types are restored; TargetInput is left alone because its type comes from its
    /// link.
    /// </summary>
    public override void FixVariableTypes()
    {
        base.FixVariableTypes();

        ApInput.Type = VarTypes.Int;
        AchievableOutput.Type = VarTypes.String;
        ApOutput.Type = VarTypes.Int;
    }

    /// <summary>
    /// Called when the linked target source pushes a waypoint name; ind is not checked. AP is
    /// pulled from the AP input only in the achievable-waypoint mode, since the other mode ignores
    /// it, and otherwise stays 10.
    /// </summary>
    public void SetInput(int ind, string inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);

        int AP = 10;
        if( EvalType != EvaluationType.GetApRequiredForPath)
        {
            if (ApInput.Ancestor.Node != null)
            {
                AP = (ApInput.Ancestor.Node as IVariableOutput).GetInt(ApInput.Ancestor.Index, act);
            }
        }

        NavigationMesh2D.Waypoint way = act.BattleArena.NavMesh.GetWaypointByName(inp);
        if (way != null)
        {
            // Evaluates with recording on and then forwards ApCount and AchievableWaypoint to
            // every successor.
            Evaluate(AP, way, act);
            for (int i = 0; i < ApOutput.Successors.Count; i++)
            {
                (ApOutput.Successors[i].Node as IVariableInput).SetInput(ApOutput.Successors[i].Index, ApCount, act);
            }
            for (int i = 0; i < AchievableOutput.Successors.Count; i++)
            {
                (AchievableOutput.Successors[i].Node as IVariableInput).SetInput(AchievableOutput.Successors[i].Index, AchievableWaypoint, act);
            }
        }
        else
        {
            Debug.Log("EvaluatePathNode : Waypoint not found.");
        }

                
    }

    /// <summary>
    /// Same flow as the string overload, but the pushed object's position snaps to the closest
    /// Regular waypoint.
    /// </summary>
    public void SetInput(int ind, GameObject inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);

        int AP = 10;
        if (EvalType != EvaluationType.GetApRequiredForPath)
        {
            if (ApInput.Ancestor.Node != null)
            {
                AP = (ApInput.Ancestor.Node as IVariableOutput).GetInt(ApInput.Ancestor.Index, act);
            }
        }
        NavigationMesh2D.Waypoint way = act.BattleArena.NavMesh.GetClosestWaypoint(inp.transform.position, NavigationMesh2D.WaypointType.Regular);
        if (way != null)
        {
            Evaluate(AP, way, act);
            for (int i = 0; i < ApOutput.Successors.Count; i++)
            {
                (ApOutput.Successors[i].Node as IVariableInput).SetInput(ApOutput.Successors[i].Index, ApCount, act);
            }
            for (int i = 0; i < AchievableOutput.Successors.Count; i++)
            {
                (AchievableOutput.Successors[i].Node as IVariableInput).SetInput(AchievableOutput.Successors[i].Index, AchievableWaypoint, act);
            }
        }
        else
        {
            Debug.Log("EvaluatePathNode : Waypoint not found.");
        }
    }

    /// <summary>
    /// Same flow again for a pushed position, which snaps to the closest Regular waypoint.
    /// </summary>
    public void SetInput(int ind, Vector2 inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);

        int AP = 10;
        if (EvalType != EvaluationType.GetApRequiredForPath)
        {
            if (ApInput.Ancestor.Node != null)
            {
                AP = (ApInput.Ancestor.Node as IVariableOutput).GetInt(ApInput.Ancestor.Index, act);
            }
        }
        NavigationMesh2D.Waypoint way = act.BattleArena.NavMesh.GetClosestWaypoint(inp, NavigationMesh2D.WaypointType.Regular);
        if (way != null)
        {
            Evaluate(AP, way, act);
            for (int i = 0; i < ApOutput.Successors.Count; i++)
            {
                (ApOutput.Successors[i].Node as IVariableInput).SetInput(ApOutput.Successors[i].Index, ApCount, act);
            }
            for (int i = 0; i < AchievableOutput.Successors.Count; i++)
            {
                (AchievableOutput.Successors[i].Node as IVariableInput).SetInput(AchievableOutput.Successors[i].Index, AchievableWaypoint, act);
            }
        }
        else
        {
            Debug.Log("EvaluatePathNode : Waypoint not found.");
        }
    }

    /// <summary>
    /// Float pushes are ignored; neither input takes that type.
    /// </summary>
    public void SetInput(int ind, float inp, EnemyActor act)
    {
    }

    /// <summary>
    /// A push of the AP value: inp becomes the budget whatever ind is, and the target is pulled
    /// from its source according to the linked type. If the target has no type yet, no case
    /// matches, way stays null and only a log line is written.
    /// </summary>
    public void SetInput(int ind, int inp, EnemyActor act)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);

        NavigationMesh2D.Waypoint way = null;
        switch (TargetInput.Type)
        {
            case VarTypes.GameObject:
                GameObject obj = (TargetInput.Ancestor.Node as IVariableOutput).GetObject(TargetInput.Ancestor.Index, act);
                way = act.BattleArena.NavMesh.GetClosestWaypoint(obj.transform.position, NavigationMesh2D.WaypointType.Regular);
                break;
            case VarTypes.String:
                string str = (TargetInput.Ancestor.Node as IVariableOutput).GetString(TargetInput.Ancestor.Index, act);
                way = act.BattleArena.NavMesh.GetWaypointByName(str);
                break;
            case VarTypes.Vector:
                Vector2 vec = (TargetInput.Ancestor.Node as IVariableOutput).GetVector(TargetInput.Ancestor.Index, act);
                way = act.BattleArena.NavMesh.GetClosestWaypoint(vec, NavigationMesh2D.WaypointType.Regular);
                break;
        }

        if (way != null)
        {
            Evaluate(inp, way, act);
            for (int i = 0; i < ApOutput.Successors.Count; i++)
            {
                (ApOutput.Successors[i].Node as IVariableInput).SetInput(ApOutput.Successors[i].Index, ApCount, act);
            }
            for (int i = 0; i < AchievableOutput.Successors.Count; i++)
            {
                (AchievableOutput.Successors[i].Node as IVariableInput).SetInput(AchievableOutput.Successors[i].Index, AchievableWaypoint, act);
            }
        }
        else
        {
            Debug.Log("EvaluatePathNode : Waypoint not found.");
        }
    }

    /// <summary>
    /// Bool pushes are ignored as well.
    /// </summary>
    public void SetInput(int ind, bool inp, EnemyActor act)
    {
    }

    /// <summary>
    /// Only the Int and String outputs produce values; the other getters return fixed defaults.
    /// </summary>
    public bool GetBool(int index, EnemyActor actor)
    {
        return false;
    }

    public float GetFloat(int index, EnemyActor actor)
    {
        return 0.0f;
    }

    /// <summary>
    /// Pull path for the AP output. The AP budget and the target are pulled from their sources,
    /// Evaluate runs with recording on, and ApCount is returned whatever index is asked. Returns -1
    /// when no waypoint is resolved.
    /// </summary>
    public int GetInt(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);

        NavigationMesh2D.Waypoint way = null;
        // An unlinked AP input falls back to 10, as elsewhere in this node.
        int inp = ApInput.Ancestor.Node == null ? 10 : (ApInput.Ancestor.Node as IVariableOutput).GetInt(ApInput.Ancestor.Index, actor);

        switch (TargetInput.Type)
        {
            case VarTypes.GameObject:
                GameObject obj = (TargetInput.Ancestor.Node as IVariableOutput).GetObject(TargetInput.Ancestor.Index, actor);
                way = actor.BattleArena.NavMesh.GetClosestWaypoint(obj.transform.position, NavigationMesh2D.WaypointType.Regular);
                break;
            case VarTypes.String:
                string str = (TargetInput.Ancestor.Node as IVariableOutput).GetString(TargetInput.Ancestor.Index, actor);
                way = actor.BattleArena.NavMesh.GetWaypointByName(str);
                break;
            case VarTypes.Vector:
                Vector2 vec = (TargetInput.Ancestor.Node as IVariableOutput).GetVector(TargetInput.Ancestor.Index, actor);
                way = actor.BattleArena.NavMesh.GetClosestWaypoint(vec, NavigationMesh2D.WaypointType.Regular);
                break;
        }

        if (way != null)
        {
            Evaluate(inp, way, actor);
            return ApCount;
        }
        else
        {
            Debug.Log("EvaluatePathNode : Waypoint not found.");
        }

        return -1;
    }

    public GameObject GetObject(int index, EnemyActor actor)
    {
        return null;
    }

    /// <summary>
    /// Pull path for the waypoint-name output, built the same way as GetInt. It returns
    /// AchievableWaypoint, which is empty when no step fits, and null when no waypoint is resolved.
    /// </summary>
    public string GetString(int index, EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);

        NavigationMesh2D.Waypoint way = null;
        int inp = ApInput.Ancestor.Node == null ? 10 : (ApInput.Ancestor.Node as IVariableOutput).GetInt(ApInput.Ancestor.Index, actor);

        switch (TargetInput.Type)
        {
            case VarTypes.GameObject:
                GameObject obj = (TargetInput.Ancestor.Node as IVariableOutput).GetObject(TargetInput.Ancestor.Index, actor);
                way = actor.BattleArena.NavMesh.GetClosestWaypoint(obj.transform.position, NavigationMesh2D.WaypointType.Regular);
                break;
            case VarTypes.String:
                string str = (TargetInput.Ancestor.Node as IVariableOutput).GetString(TargetInput.Ancestor.Index, actor);
                way = actor.BattleArena.NavMesh.GetWaypointByName(str);
                break;
            case VarTypes.Vector:
                Vector2 vec = (TargetInput.Ancestor.Node as IVariableOutput).GetVector(TargetInput.Ancestor.Index, actor);
                way = actor.BattleArena.NavMesh.GetClosestWaypoint(vec, NavigationMesh2D.WaypointType.Regular);
                break;
        }

        if (way != null)
        {
            Evaluate(inp, way, actor);
            return AchievableWaypoint;
        }
        else
        {
            Debug.Log("EvaluatePathNode : Waypoint not found.");
        }

        return null;
    }

    public Vector2 GetVector(int index, EnemyActor actor)
    {
        return Vector2.zero;
    }

    #endregion
}
