/*
 * Chooses a cover spot for an enemy actor relative to a target object and passes the result on
 * through a behaviour-tree graph. The editor half hit-tests the node's knobs, wires and unwires
 * connections, and saves or restores them. At run time the target comes from the node wired into
 * TargetObject, and FindCover resets the shared result fields, then runs the search picked by
 * SearchType. Each search narrows the arena's covers with AvailabilityFilter,
 * VisibilityAndRangeFilter and, for one mode, ReachabilityFilter, then a Select method writes
 * FoundCover, RightWay and WaypointPosition. GetInstructions, the getters and SetInput all read
 * those fields after running a search.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Acts as a flow node with one flow input and two flow outputs (Then and Else), and as a variable
/// node with one GameObject input and two outputs (cover object and waypoint vector).
/// </summary>
public class SeekCoverNode : NodeBase, IFlowInput, IFlowOutput, IVariableOutput, IVariableInput {

    public NodeBase.InputFlowKnob FlowInput;
    public NodeBase.InputVariableKnob TargetObject;
    public NodeBase.OutputFlowKnob FlowThenOutput;
    public NodeBase.OutputFlowKnob FlowElseOutput;
    public NodeBase.OutputVariableKnob CoverOutput;
    public NodeBase.OutputVariableKnob PositionOutput;
    /// <summary>
    /// The last search result: the chosen cover hub, or null when nothing qualified. The Select
    /// methods write it together with RightWay and WaypointPosition, and GetInstructions and the
    /// getters read it.
    /// </summary>
    public TBCoverSystemHub FoundCover;
    /// <summary>
    /// Waypoint position the actor should stand on for FoundCover. It is zero after a reset or when
    /// no cover was found.
    /// </summary>
    public Vector2 WaypointPosition = Vector2.zero;
    /// <summary>
    /// True when the chosen side of the cover is its right waypoint, false for the left one.
    /// GetVector uses it to pick which waypoint to return.
    /// </summary>
    public bool RightWay;

    /// <summary>
    /// Each value selects one branch of the switch in FindCover. SerializeNode stores the value as
    /// an int in SelectedPopup, so reordering the members changes what saved trees mean.
    /// </summary>
    public enum CoverSearchType {
        BestAngle,
        BestAngleAndTaken,
        ClosestWithLoS,
        FurthestReachableOrAnyOther
    }
    public CoverSearchType SearchType;

    /// <summary>
    /// Builds all six knobs and fixes the variable types: the target input and cover output carry
    /// GameObjects, the position output carries a vector. The window starts at the given editor
    /// position with a fixed 230 by 160 size.
    /// </summary>
    public SeekCoverNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id) {
        NodeName = "Seek Cover Node";
        WindowSize = new Rect(pos.x, pos.y, 230, 160);
        FlowInput = new NodeBase.InputFlowKnob();
        FlowThenOutput = new NodeBase.OutputFlowKnob();
        FlowElseOutput = new NodeBase.OutputFlowKnob();
        CoverOutput = new NodeBase.OutputVariableKnob();
        TargetObject = new NodeBase.InputVariableKnob();
        PositionOutput = new NodeBase.OutputVariableKnob();

        TargetObject.Type = VarTypes.GameObject;
        PositionOutput.Type = VarTypes.Vector;

        this.FlowKnobTexture = flowTex;
        this.VarKnobTexture = varTex;
        // Starts at -1, which is outside the valid knob indices 0 and 1, so no knob counts as
        // clicked yet.
        ClickIndex = -1;
        CoverOutput.Type = VarTypes.GameObject;

    }

    #region NodeBaseImplementation

    public Texture2D FlowKnobTexture { get; set; }
    public Texture2D VarKnobTexture { get; set; }

    public InputFlowKnob InputFlow {
        get {
            return FlowInput;
        }
    }

    /// <summary>
    /// The array is rebuilt on every call, but its elements are the knob fields themselves, so
    /// changing an element's Successors changes the node. Index 0 is Then and index 1 is Else,
    /// matching the ClickIndex values set in CheckOutputKnobClick.
    /// </summary>
    public OutputFlowKnob[] OutputFlow {
        get {
            return new OutputFlowKnob[2] { FlowThenOutput, FlowElseOutput };
        }
    }

    /// <summary>
    /// Index 0 is the cover object and index 1 is the waypoint position. The same indices are used
    /// by ClickIndex, InputType, GetVector, serialization and RemoveConnection.
    /// </summary>
    public OutputVariableKnob[] VariableOutputs {
        get {
            return new OutputVariableKnob[2] { CoverOutput, PositionOutput };
        }
    }

    public InputVariableKnob[] VariableInputs {
        get {
            return new InputVariableKnob[1] { TargetObject };
        }
    }

    /// <summary>
    /// Returns true and records ClickType and ClickIndex for the first input knob under the mouse.
    /// It checks the flow input before the target input.
    /// </summary>
    public override bool CheckInputKnobClick(Vector2 mousePos) {

        // Knob areas are stored relative to the node window, so the mouse position is shifted by
        // the window origin first. GetHandleRect does the reverse shift.
        Vector2 mousePosL = mousePos;
        mousePosL.x -= this.WindowSize.x;
        mousePosL.y -= this.WindowSize.y;

        if (FlowInput.InteractArea.Contains(mousePosL)) {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
            return true;
        }

        if (TargetObject.InteractArea.Contains(mousePosL)) {
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks the Then and Else flow knobs, then the cover and position variable knobs. The first
    /// match sets ClickType and the ClickIndex of that knob within its output array.
    /// </summary>
    public override bool CheckOutputKnobClick(Vector2 mousePos) {

        Vector2 mousePosL = mousePos;
        mousePosL.x -= this.WindowSize.x;
        mousePosL.y -= this.WindowSize.y;

        if (FlowThenOutput.InteractArea.Contains(mousePosL)) {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 0;
            return true;
        }

        if (FlowElseOutput.InteractArea.Contains(mousePosL)) {
            ClickType = ClickedKnobType.OutputFlow;
            ClickIndex = 1;
            return true;
        }

        if (CoverOutput.InteractArea.Contains(mousePosL)) {
            ClickType = ClickedKnobType.OutputVariable;
            ClickIndex = 0;
            return true;
        }

        if (PositionOutput.InteractArea.Contains(mousePosL)) {
            ClickType = ClickedKnobType.OutputVariable;
            ClickIndex = 1;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Links this node's clicked knob to the clicked knob of node, but only for matching pairs:
    /// input flow to output flow, or input variable to output variable. Any other pairing returns
    /// without a change.
    /// </summary>
    public override void AssignNode(NodeBase node) {

        if (ClickType == ClickedKnobType.InputFlow) {
            if (node.ClickType != ClickedKnobType.OutputFlow) {
                return;
            }

            // An input holds only one ancestor, so an existing link is removed from both ends
            // before the new one is stored.
            if (InputFlow.Ancestor.Node != null) {
                RemoveConnection(
                    new NodeBase.ConnectionInfo(ClickType, ClickIndex, this),
                    NodeBase.ConnectionInfo.zero);
            }

            // Stores the ancestor's output index, taken from its ClickIndex, so that later lookups
            // address the right knob on that node.
            InputFlow.Ancestor = new NodeBase.ConnectionInfo(ClickedKnobType.OutputFlow, node.ClickIndex, node);
            // The other node is called back here, and its ClickType is an output type, so it adds
            // the reverse successor entry. The two output branches below only add to their own
            // list and make no callback, so the ancestor side is always set by the input end.
            node.AssignNode(this);
        } else if (ClickType == ClickedKnobType.OutputFlow) {
            if (node.ClickType != ClickedKnobType.InputFlow) {
                return;
            }

            // Output flows may have many successors, so the new link is appended rather than
            // replacing earlier ones. Adding the same node and index twice gives a duplicate
            // entry.
            OutputFlow[ClickIndex].Successors.Add(new NodeBase.ConnectionInfo(ClickedKnobType.InputFlow, node.ClickIndex, node));

        } else if (ClickType == ClickedKnobType.InputVariable) {
            if (node.ClickType != ClickedKnobType.OutputVariable) {
                return;
            }

            if (TargetObject.Ancestor.Node != null) {
                RemoveConnection(
                    new NodeBase.ConnectionInfo(ClickType, ClickIndex, this),
                    NodeBase.ConnectionInfo.zero);
            }

            // Copies the ancestor's actual click type and index. The index tells GetInstructions
            // and the getters which of that node's outputs to read.
            TargetObject.Ancestor = new NodeBase.ConnectionInfo(node.ClickType, node.ClickIndex, node);
            node.AssignNode(this);
        } else if (ClickType == ClickedKnobType.OutputVariable) {
            if (node.ClickType != ClickedKnobType.InputVariable) {
                return;
            }

            // ClickIndex 0 adds to the cover output and 1 adds to the position output, following
            // the VariableOutputs order.
            VariableOutputs[ClickIndex].Successors.Add(
               new NodeBase.ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));
        }
    }

    /// <summary>
    /// Removes a link and returns the ConnectionInfo it removed, or ConnectionInfo.zero when
    /// nothing matched. For an input knob, info only supplies the knob type. For an output knob,
    /// info.Index picks the knob, info.Node is the connected node and auxInfo.Index is that node's
    /// input index.
    /// </summary>
    public override NodeBase.ConnectionInfo RemoveConnection(NodeBase.ConnectionInfo info, NodeBase.ConnectionInfo auxInfo) {

        NodeBase.ConnectionInfo ancestor = NodeBase.ConnectionInfo.zero;

        if (info.ConnectionType == ClickedKnobType.InputFlow) {
            if (InputFlow.Ancestor.Node == null) {
                return ancestor;
            }

            // Asks the ancestor to drop its successor entry. The first argument names the
            // ancestor's own output knob and this node. The second is passed as the aux info, so
            // its Index, which is this node's input index, matches the ancestor's stored successor
            // entry.
            InputFlow.Ancestor.Node.RemoveConnection(
                new NodeBase.ConnectionInfo(InputFlow.Ancestor.ConnectionType, InputFlow.Ancestor.Index, this),
                info);
            // The old ancestor is saved before the node reference is cleared, so the caller can
            // see what was disconnected.
            ancestor = InputFlow.Ancestor;
            InputFlow.Ancestor.Node = null;

        } else if (info.ConnectionType == ClickedKnobType.OutputFlow) {
            // Removes every successor entry that matches both the node and its input index, so
            // duplicate entries go too. The value returned is the last one removed.
            for (int i = 0; i < OutputFlow[info.Index].Successors.Count; i++) {
                if (OutputFlow[info.Index].Successors[i].Node == info.Node) {
                    if (OutputFlow[info.Index].Successors[i].Index == auxInfo.Index) {
                        ancestor = OutputFlow[info.Index].Successors[i];
                        OutputFlow[info.Index].Successors.RemoveAt(i);
                        // Steps back after RemoveAt so the element that shifted into slot i is
                        // checked as well.
                        i--;
                    }
                }
            }

        } else if (info.ConnectionType == ClickedKnobType.InputVariable) {
            if (TargetObject.Ancestor.Node == null) {
                return ancestor;
            }

            TargetObject.Ancestor.Node.RemoveConnection(
                new NodeBase.ConnectionInfo(TargetObject.Ancestor.ConnectionType, TargetObject.Ancestor.Index, this),
               info);
            ancestor = TargetObject.Ancestor;
            TargetObject.Ancestor.Node = null;

        } else if (info.ConnectionType == ClickedKnobType.OutputVariable) {
            // A negative index, such as an unset ClickIndex of -1, would be an invalid array
            // index, so it exits with the zero info.
            if (info.Index < 0) {
                return ancestor;
            }
            for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++) {
                if (VariableOutputs[info.Index].Successors[i].Node == info.Node) {
                    if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index) {
                        ancestor = VariableOutputs[info.Index].Successors[i];
                        VariableOutputs[info.Index].Successors.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        return ancestor;

    }

    /// <summary>
    /// Gives the knob rectangle in editor window space by adding the node's window position to the
    /// knob's local area. Flow knobs do this inline and variable knobs use TransformToGlobal. Other
    /// cases go to the base class.
    /// </summary>
    public override Rect GetHandleRect(ClickedKnobType type, int ind) {

        if ((type == ClickedKnobType.InputFlow) && (ind == 0)) {
            return new Rect(FlowInput.InteractArea.position + WindowSize.position, FlowInput.InteractArea.size);
        }

        if (type == ClickedKnobType.OutputFlow) {
            return new Rect(OutputFlow[ind].InteractArea.position + WindowSize.position, OutputFlow[ind].InteractArea.size);
        }

        if (type == ClickedKnobType.InputVariable) {
            return TransformToGlobal(TargetObject.InteractArea);
        }
        if (type == ClickedKnobType.OutputVariable) {
            return TransformToGlobal(VariableOutputs[ind].InteractArea);
        }

        return base.GetHandleRect(type, ind);
    }

    /// <summary>
    /// Returns the type of the output at info.Index: 0 gives the cover output type (GameObject) and
    /// 1 gives the position output type (Vector). Any other index gives Void.
    /// </summary>
    public override VarTypes InputType(ConnectionInfo info) {

        if (info.Index == 0) {
            return CoverOutput.Type;
        }

        if (info.Index == 1) {
            return PositionOutput.Type;
        }

        return VarTypes.Void;
    }

    /// <summary>
    /// Removes every link on all six knobs. Inputs are cleared through this node's
    /// RemoveConnection, and outputs are cleared by asking each successor to remove its link.
    /// </summary>
    public override void DisconnectAll() {
        if (FlowInput.Ancestor.Node != null) {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);
        }

        if (FlowThenOutput.Successors.Count > 0) {
            // Walks from the last entry down, so the loop stays valid if the call on the successor
            // shrinks this list.
            for (int i = FlowThenOutput.Successors.Count - 1; i >= 0; i--) {
                ConnectionInfo inf = FlowThenOutput.Successors[i];
                inf.Node.RemoveConnection(inf, ConnectionInfo.zero);
            }
        }

        if (TargetObject.Ancestor.Node != null) {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), ConnectionInfo.zero);
        }

        if (FlowElseOutput.Successors.Count > 0) {
            for (int i = FlowElseOutput.Successors.Count - 1; i >= 0; i--) {
                ConnectionInfo inf = FlowElseOutput.Successors[i];
                inf.Node.RemoveConnection(inf, ConnectionInfo.zero);
            }
        }

        if (CoverOutput.Successors.Count > 0) {
            for (int i = CoverOutput.Successors.Count - 1; i >= 0; i--) {
                ConnectionInfo inf = CoverOutput.Successors[i];
                inf.Node.RemoveConnection(inf, ConnectionInfo.zero);
            }
        }

        if (PositionOutput.Successors.Count > 0) {
            for (int i = PositionOutput.Successors.Count - 1; i >= 0; i--) {
                ConnectionInfo inf = PositionOutput.Successors[i];
                inf.Node.RemoveConnection(inf, ConnectionInfo.zero);
            }
        }

    }

    #endregion


    /// <summary>
    /// Adds each knob's area, type and links to the base record. Links are saved by the connected
    /// node's SerializationIndex instead of by reference. DeserializeClass reads the arrays in the
    /// same order: flow output 0 is Then and 1 is Else, variable output 0 is the cover and 1 is the
    /// position.
    /// </summary>
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode() {
        BehaviourTreeScriptableObject.Node_Serialized nodeData = base.SerializeNode();

        nodeData.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(this.FlowInput.InteractArea, VarTypes.Void);
        if (FlowInput.Ancestor.Node != null) {
            // An input saves at most one entry, which is its ancestor. An unconnected input saves
            // an empty list.
            nodeData.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));
        }

        // Flow knobs carry no value, so they are saved with the Void type.
        nodeData.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[2];
        nodeData.FlowOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(this.FlowThenOutput.InteractArea, VarTypes.Void);
        for (int i = 0; i < FlowThenOutput.Successors.Count; i++) {
            nodeData.FlowOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                FlowThenOutput.Successors[i].Node.SerializationIndex,
                FlowThenOutput.Successors[i].ConnectionType,
                FlowThenOutput.Successors[i].Index));
        }

        nodeData.FlowOutputs[1] = new BehaviourTreeScriptableObject.IO_Serialized(this.FlowElseOutput.InteractArea, VarTypes.Void);
        for (int i = 0; i < FlowElseOutput.Successors.Count; i++) {
            nodeData.FlowOutputs[1].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                FlowElseOutput.Successors[i].Node.SerializationIndex,
                FlowElseOutput.Successors[i].ConnectionType,
                FlowElseOutput.Successors[i].Index));
        }

        nodeData.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[1];
        nodeData.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(this.TargetObject.InteractArea, TargetObject.Type);
        if (TargetObject.Ancestor.Node != null) {
            nodeData.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(TargetObject.Ancestor.Node.SerializationIndex, TargetObject.Ancestor.ConnectionType, TargetObject.Ancestor.Index));
        }

        nodeData.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[2];
        nodeData.VariableOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(this.CoverOutput.InteractArea, CoverOutput.Type);
        for (int i = 0; i < CoverOutput.Successors.Count; i++) {
            nodeData.VariableOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                CoverOutput.Successors[i].Node.SerializationIndex,
                CoverOutput.Successors[i].ConnectionType,
                CoverOutput.Successors[i].Index));
        }

        nodeData.VariableOutputs[1] = new BehaviourTreeScriptableObject.IO_Serialized(this.PositionOutput.InteractArea, PositionOutput.Type);
        for (int i = 0; i < PositionOutput.Successors.Count; i++) {
            nodeData.VariableOutputs[1].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(
                PositionOutput.Successors[i].Node.SerializationIndex,
                PositionOutput.Successors[i].ConnectionType,
                PositionOutput.Successors[i].Index));
        }

        // ClassType tells the loader which node class to rebuild. SelectedPopup holds the
        // SearchType as its int value.
        nodeData.ClassType = (int)BehaviourTreeScriptableObject.NodeType.SeekCoverNode;
        nodeData.SelectedPopup = (int)SearchType;

        return nodeData;
    }

    /// <summary>
    /// Rebuilds knob areas and links from saved data. Here nodes must be indexed by the same
    /// SerializationIndex values that SerializeNode wrote, because each NodeId is used straight as
    /// a list index.
    /// </summary>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes) {
        base.DeserializeClass(data, nodes);

        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0) {
            // Only the first saved entry is used, since an input has one ancestor.
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }

        FlowThenOutput.InteractArea = data.FlowOutputs[0].InteractArea;
        // Successor entries are appended to the existing lists, so this assumes the knobs start
        // empty, as they do after construction.
        for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++) {
            FlowThenOutput.Successors.Add(new ConnectionInfo(
                data.FlowOutputs[0].NodeIndices[i].ConnectionType,
                data.FlowOutputs[0].NodeIndices[i].Index,
                nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]
                ));
        }

        FlowElseOutput.InteractArea = data.FlowOutputs[1].InteractArea;
        for (int i = 0; i < data.FlowOutputs[1].NodeIndices.Count; i++) {
            FlowElseOutput.Successors.Add(new ConnectionInfo(
                data.FlowOutputs[1].NodeIndices[i].ConnectionType,
                data.FlowOutputs[1].NodeIndices[i].Index,
                nodes[data.FlowOutputs[1].NodeIndices[i].NodeId]
                ));
        }

        TargetObject.InteractArea = data.VariableInputs[0].InteractArea;
        if (data.VariableInputs[0].NodeIndices.Count > 0) {
            TargetObject.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            TargetObject.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
            TargetObject.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
        }

        CoverOutput.InteractArea = data.VariableOutputs[0].InteractArea;
        // The saved type is restored here, but FixVariableTypes sets it back to GameObject.
        CoverOutput.Type = data.VariableOutputs[0].VarType;
        for (int i = 0; i < data.VariableOutputs[0].NodeIndices.Count; i++) {
            CoverOutput.Successors.Add(new ConnectionInfo(
                 data.VariableOutputs[0].NodeIndices[i].ConnectionType,
                 data.VariableOutputs[0].NodeIndices[i].Index,
                 nodes[data.VariableOutputs[0].NodeIndices[i].NodeId]
                 ));
        }

        // Saved data with only one variable output is accepted. The position knob then keeps the
        // area and type set by the constructor and has no links.
        if (data.VariableOutputs.Length > 1) {
            PositionOutput.InteractArea = data.VariableOutputs[1].InteractArea;
            PositionOutput.Type = data.VariableOutputs[1].VarType;
            for (int i = 0; i < data.VariableOutputs[1].NodeIndices.Count; i++) {
                PositionOutput.Successors.Add(new ConnectionInfo(
                     data.VariableOutputs[1].NodeIndices[i].ConnectionType,
                     data.VariableOutputs[1].NodeIndices[i].Index,
                     nodes[data.VariableOutputs[1].NodeIndices[i].NodeId]
                     ));
            }
        }

        // Casts the stored int straight back. A value outside the enum reaches the default case in
        // FindCover, which searches nothing.
        SearchType = (CoverSearchType)data.SelectedPopup;
    }

    /// <summary>
    /// Runtime step. It resolves the target, runs the search once, pushes the results to the
    /// connected variable inputs, then appends the instructions of every node on the Then branch if
    /// a cover was found, or on the Else branch if not. Successors are visited in list order.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor) {
        List<EnemyActor.AIInstruction> instrList = base.GetInstructions(actor);

        // Without a target the search cannot run, so only the base instructions are returned and
        // no output or branch is triggered.
        if (TargetObject.Ancestor.Node == null) {
            Debug.Log(NodeName + " misses Target object Input.");
            return instrList;
        }

        // Reads the target from the connected node's output selected by the stored ancestor index.
        GameObject target = (TargetObject.Ancestor.Node as IVariableOutput).GetObject(TargetObject.Ancestor.Index, actor);
        // Calls with record set to false, so no variable state is recorded for this run. The
        // getters and SetInput record it.
        FindCover(actor, target, false);

        // Values are set before the flow branches run, so the downstream nodes see this search's
        // cover (or null) and waypoint.
        for (int i = 0; i < CoverOutput.Successors.Count; i++) {
            (CoverOutput.Successors[i].Node as IVariableInput).SetInput(CoverOutput.Successors[i].Index, ((FoundCover != null) ? FoundCover.gameObject : null), actor);
        }

        for (int i = 0; i < PositionOutput.Successors.Count; i++) {
            (PositionOutput.Successors[i].Node as IVariableInput).SetInput(PositionOutput.Successors[i].Index, WaypointPosition, actor);
        }

        // A successful search means any non-null FoundCover. WaypointPosition is not checked.
        if (FoundCover != null) {
            for (int i = 0; i < FlowThenOutput.Successors.Count; i++) {
                List<EnemyActor.AIInstruction> tmpNodeInstrList = FlowThenOutput.Successors[i].Node.GetInstructions(actor);
                instrList.AddRange(tmpNodeInstrList);
            }
        } else {
            for (int i = 0; i < FlowElseOutput.Successors.Count; i++) {
                List<EnemyActor.AIInstruction> tmpNodeInstrList = FlowElseOutput.Successors[i].Node.GetInstructions(actor);
                instrList.AddRange(tmpNodeInstrList);
            }
        }

        return instrList;
    }

    /// <summary>
    /// Resets all three variable knobs to their fixed types, which overrides types loaded by
    /// DeserializeClass.
    /// </summary>
    public override void FixVariableTypes() {
        base.FixVariableTypes();
        TargetObject.Type = VarTypes.GameObject;
        PositionOutput.Type = VarTypes.Vector;
        CoverOutput.Type = VarTypes.GameObject;
    }

    /// <summary>
    /// Entry point for every search. Results are left in FoundCover, RightWay and WaypointPosition,
    /// not returned. If the chosen search finds nothing, the reset values remain: null, false and
    /// zero.
    /// </summary>
    public void FindCover(EnemyActor act, GameObject target, bool record = true) {

        // When record is true, the tree records this node's variable state for the actor before
        // the fields change.
        if (record) {
            ParentTree.RecordVariableState(this.SerializationIndex, act);
        }
        // The reset is needed because the Select methods only write when a candidate beats the
        // current best. Without it, a failed search would keep the previous result.
        FoundCover = null;
        RightWay = false;
        WaypointPosition = Vector2.zero;

        switch (SearchType) {
            case CoverSearchType.BestAngle:
                StandardCoverSearch(act, target);
                break;
            case CoverSearchType.BestAngleAndTaken:
                StandardCoverSearch(act, target, true);
                break;
            case CoverSearchType.ClosestWithLoS:
                ClosestLoSSearch(act, target);
                break;
            case CoverSearchType.FurthestReachableOrAnyOther:
                FurthestInRange(act, target);
                break;
            default:
                break;
        }


    }

    /// <summary>
    /// Picks the cover the actor can reach in the fewest waypoints. Both free and occupied covers
    /// take part; for an occupied cover the path is measured to the waypoint next to the taken one.
    /// </summary>
    public void ClosestLoSSearch(EnemyActor act, GameObject target) {
        // Every filter aims at a point 2.5 units above the target's position.
        Vector3 pos = target.transform.position + Vector3.up * 2.5f;
        List<TBCoverSystemHub> taken;
        List<TBCoverSystemHub> filtered = AvailabilityFilter(pos, act, act.BattleArena.Covers, out taken);
        filtered = VisibilityAndRangeFilter(pos, act, filtered, true, true);
        // Occupied covers are tested from the linked neighbouring waypoint (nextWay set to true),
        // since their own waypoint is in use.
        taken = VisibilityAndRangeFilter(pos, act, taken, true, true, true);

        // The aim point is passed as a Vector2, so its z component is dropped.
        SelectBasedOnDistance(filtered, taken, act, pos);
    }

    /// <summary>
    /// Picks the free cover with the widest aim angle that the weapon's angle limits allow. When
    /// searchTaken is true and no free cover qualifies, occupied covers are tried from their
    /// neighbouring waypoints.
    /// </summary>
    public void StandardCoverSearch(EnemyActor act, GameObject target, bool searchTaken = false) {
        Vector3 pos = target.transform.position + Vector3.up * 2.5f;
        List<TBCoverSystemHub> taken;
        List<TBCoverSystemHub> filtered = AvailabilityFilter(pos, act, act.BattleArena.Covers, out taken);
        filtered = VisibilityAndRangeFilter(pos, act, filtered, true, true);

        // The angle pass uses the target's raw position, without the 2.5-unit lift used in the
        // filters.
        SelectBasedOnAngle(filtered, act, target.transform.position);

        // Occupied covers are only considered after the free ones failed, so a free cover always
        // wins in this mode.
        if (FoundCover == null && searchTaken) {
            taken = VisibilityAndRangeFilter(pos, act, taken, true, true, true);
            SelectBasedOnAngle(taken, act, target.transform.position, true);
        }
    }

    /// <summary>
    /// Among the covers that pass the visibility and range tests, it looks for reachable ones
    /// within growing movement budgets of 1, 2 and then 6 times the actor's MoveSpeed, stopping at
    /// the first budget that gives at least one. From that set it takes the cover whose shooting
    /// position is furthest from the target.
    /// </summary>
    public void FurthestInRange(EnemyActor act, GameObject target) {
        Vector3 pos = target.transform.position + Vector3.up * 2.5f;
        List<TBCoverSystemHub> taken;
        List<TBCoverSystemHub> filtered = AvailabilityFilter(pos, act, act.BattleArena.Covers, out taken);
        filtered = VisibilityAndRangeFilter(pos, act, filtered, true, true);

        // Each ReachabilityFilter call gets the same copied list, so every retry starts again from
        // the full set of visible, in-range covers.
        List<TBCoverSystemHub> bkp = new List<TBCoverSystemHub>();
        bkp.AddRange(filtered);

        // Only free covers reach SelectFurthest. The taken list returned here is not passed on.
        filtered = ReachabilityFilter(pos, act, bkp, 1, out taken);
        if (filtered.Count == 0) {
            filtered = ReachabilityFilter(pos, act, bkp, 2, out taken);
            if (filtered.Count == 0) {
                filtered = ReachabilityFilter(pos, act, bkp, 6, out taken);
            }
        }

        SelectFurthest(filtered, act, pos);
    }

    /// <summary>
    /// Keeps the covers whose shooting position lies within the actor's shooting range of the
    /// target, with line of sight, when the matching test flags are set. A flag set to false lets
    /// every cover pass that test. When nextWay is true, the shooting position is taken from the
    /// waypoint linked to the cover's side waypoint.
    /// </summary>
    public List<TBCoverSystemHub> VisibilityAndRangeFilter(Vector3 target, EnemyActor act, List<TBCoverSystemHub> covers, bool testVisibility, bool testRange, bool nextWay = false) {
        List<TBCoverSystemHub> resultCovers = new List<TBCoverSystemHub>();

        // This builds the offset from the actor's standing waypoint to its aim height: the hip
        // bone x, the straight-aim bone y, minus the current waypoint. Adding it to a cover
        // waypoint gives the point the actor would shoot from there.
        Vector2 hip = (Vector2)act.WeaponController.HipBone.position;
        hip.y = act.WeaponController.StraightAimBone.position.y;
        hip -= (Vector2)act.CurrentWaypoint.Position;

        for (int i = 0; i < covers.Count; i++) {

            // A positive x difference means the target lies to the right of the cover, so the
            // cover's left waypoint is used. For example, a target at x 10 and a cover at x 4 give
            // 6, which selects the left way. A difference of zero selects the right way.
            bool isLeftWay = ((target - covers[i].transform.position).x > 0);

            bool inRange = testRange ? false : true;
            bool visible = testVisibility ? false : true;

            Vector2 dir;
            Vector2 pos;
            if (isLeftWay) {
                // Follows the link stored under the side key to the adjacent waypoint. This is the
                // spot used when the cover itself is occupied.
                if (nextWay) {
                    var reg = covers[i].LeftWaypoint;
                    var other = reg.Links[reg.LeftKey].Other(reg);
                    pos = other.Position + hip;
                } else {
                    pos = covers[i].LeftWaypoint.Position + hip;
                }
            } else {
                if (nextWay) {
                    var reg = covers[i].RightWaypoint;
                    var other = reg.Links[reg.RightKey].Other(reg);
                    pos = other.Position + hip;
                } else {
                    pos = covers[i].RightWaypoint.Position + hip;
                }
            }

            // dir runs from the shooting position to the lifted target. Its length is the shooting
            // distance used by both tests.
            dir = (Vector2)target - pos;
            // The ray is cast twice as far as ShootRange, so blockers are found beyond the target
            // distance as well. Only hits nearer than the target count as blocking.
            RaycastHit2D losHit = Physics2D.Raycast(pos, dir.normalized, 2.0f * act.ShootRange, (int)MasksHolder.Instance.ArenaVisionBlockingMask);

            if (testRange) {
                // Both limits are inclusive. With MinShootRange 2 and ShootRange 8, distances of
                // 2, 5 and 8 pass, while 1.9 or 8.1 fail.
                inRange = (dir.magnitude <= act.ShootRange) && (dir.magnitude >= act.MinShootRange);

            }

            if (testVisibility) {

                // No hit means a clear line. A hit counts as clear only if it is further away than
                // the target: with a distance of 5, a hit at 7 is visible and a hit at 3 is
                // blocked.
                if (!losHit) {
                    visible = true;
                } else {
                    visible = (losHit.distance > dir.magnitude);
                }
            }

            if (visible && inRange) {
                resultCovers.Add(covers[i]);
            }

        }

        return resultCovers;
    }

    /// <summary>
    /// Splits the live, enabled covers by the side facing away from the target. A cover goes to the
    /// result list if that side is free or held by act and a path to it exists. It goes to
    /// takenCovers if another actor holds the side and a path exists to the waypoint linked to that
    /// side. Covers that match neither case are dropped.
    /// </summary>
    public List<TBCoverSystemHub> AvailabilityFilter(Vector3 target, EnemyActor act, List<TBCoverSystemHub> covers, out List<TBCoverSystemHub> takenCovers) {
        List<TBCoverSystemHub> resultCovers = new List<TBCoverSystemHub>();
        takenCovers = new List<TBCoverSystemHub>();

        for (int i = 0; i < covers.Count; i++) {

            // Dead or disabled covers are skipped before any pathfinding.
            if (!covers[i].Alive) {
                continue;
            }

            if (!covers[i].Enabled) {
                continue;
            }
            // Uses the same side rule as the other filters, so every stage agrees on which
            // waypoint a cover offers.
            bool isLeftWay = ((target - covers[i].transform.position).x > 0);

            if (!isLeftWay) {
                // A side held by the searching actor itself still counts as free, so the actor can
                // pick the cover it already uses.
                if ((covers[i].RightInhabitant == null) || (covers[i].RightInhabitant == act)) {
                    if (covers[i].RightWaypoint != null) {
                        List<NavigationMesh2D.NavigationInstruction> path =
                         act.BattleArena.NavMesh.FindPath(act.CurrentWaypoint.Position, covers[i].RightWaypoint.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act));

                        // A null path means the navmesh found no route under the current slows,
                        // taken waypoints and blocking waypoints.
                        if (path != null) {
                            resultCovers.Add(covers[i]);
                        }
                    }
                } else if ((covers[i].RightInhabitant != null) && (covers[i].RightInhabitant != act)) {
                    // A negative key means the side waypoint has no linked neighbour, so an
                    // occupied cover without one is dropped.
                    if ((covers[i].RightWaypoint != null) && (covers[i].RightWaypoint.RightKey >= 0)) {
                        // Other resolves the far end of the link from the given waypoint, which is
                        // the neighbouring spot next to the occupied one.
                        NavigationMesh2D.Waypoint takenCoverPoint = covers[i].RightWaypoint.Links[covers[i].RightWaypoint.RightKey].Other(covers[i].RightWaypoint);
                        List<NavigationMesh2D.NavigationInstruction> path = act.BattleArena.NavMesh.FindPath(act.CurrentWaypoint.Position, takenCoverPoint.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act));

                        if (path != null) {
                            takenCovers.Add(covers[i]);
                        }
                    }
                }
            } else {
                if ((covers[i].LeftInhabitant == null) || (covers[i].LeftInhabitant == act)) {
                    if (covers[i].LeftWaypoint != null) {
                        List<NavigationMesh2D.NavigationInstruction> path =
                         act.BattleArena.NavMesh.FindPath(act.CurrentWaypoint.Position, covers[i].LeftWaypoint.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act));

                        if (path != null) {
                            resultCovers.Add(covers[i]);
                        }
                    }
                } else if ((covers[i].LeftInhabitant != null) && (covers[i].LeftInhabitant != act)) {
                    if ((covers[i].LeftWaypoint != null) && (covers[i].LeftWaypoint.LeftKey >= 0)) {

                        NavigationMesh2D.Waypoint takenCoverPoint = covers[i].LeftWaypoint.Links[covers[i].LeftWaypoint.LeftKey].Other(covers[i].LeftWaypoint);
                        List<NavigationMesh2D.NavigationInstruction> path =
                           act.BattleArena.NavMesh.FindPath(act.CurrentWaypoint.Position, takenCoverPoint.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act));

                        if (path != null) {
                            takenCovers.Add(covers[i]);
                        }
                    }
                }
            }

        }

        return resultCovers;
    }

    /// <summary>
    /// Uses the same split as AvailabilityFilter, but also requires the path's total price to fit
    /// the movement budget. The last instruction's PathPrice is the cost that gets compared. Only
    /// the free covers are returned; the occupied ones go out through takenCovers.
    /// </summary>
    public List<TBCoverSystemHub> ReachabilityFilter(Vector3 target, EnemyActor act, List<TBCoverSystemHub> covers, int ap, out List<TBCoverSystemHub> takenCovers) {
        List<TBCoverSystemHub> resultCovers = new List<TBCoverSystemHub>();
        takenCovers = new List<TBCoverSystemHub>();

        // The budget is ap times the actor's MoveSpeed. For example, MoveSpeed 4 with ap 2 gives 8
        // points, so a path priced 8 passes and one priced 9 does not.
        int pointsLeft = ap * act.MoveSpeed;
        for (int i = 0; i < covers.Count; i++) {

            if (!covers[i].Alive) {
                continue;
            }

            if (!covers[i].Enabled) {
                continue;
            }
            bool isLeftWay = ((target - covers[i].transform.position).x > 0);

            if (!isLeftWay) {
                if ((covers[i].RightInhabitant == null) || (covers[i].RightInhabitant == act)) {
                    if (covers[i].RightWaypoint != null) {
                        List<NavigationMesh2D.NavigationInstruction> path =
                         act.BattleArena.NavMesh.FindPath(act.CurrentWaypoint.Position, covers[i].RightWaypoint.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act));

                        if (path != null) {

                            // The last instruction's PathPrice is taken as the cost of the whole
                            // route.
                            if (path[path.Count - 1].PathPrice <= pointsLeft) {
                                resultCovers.Add(covers[i]);
                            }
                        }
                    }
                } else if ((covers[i].RightInhabitant != null) && (covers[i].RightInhabitant != act)) {
                    if ((covers[i].RightWaypoint != null) && (covers[i].RightWaypoint.RightKey >= 0)) {
                        NavigationMesh2D.Waypoint takenCoverPoint = covers[i].RightWaypoint.Links[covers[i].RightWaypoint.RightKey].Other(covers[i].RightWaypoint);
                        List<NavigationMesh2D.NavigationInstruction> path = act.BattleArena.NavMesh.FindPath(act.CurrentWaypoint.Position, takenCoverPoint.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act));

                        if (path != null) {

                            if (path[path.Count - 1].PathPrice <= pointsLeft) {
                                takenCovers.Add(covers[i]);
                            }
                        }
                    }
                }
            } else {
                if ((covers[i].LeftInhabitant == null) || (covers[i].LeftInhabitant == act)) {
                    if (covers[i].LeftWaypoint != null) {
                        List<NavigationMesh2D.NavigationInstruction> path =
                         act.BattleArena.NavMesh.FindPath(act.CurrentWaypoint.Position, covers[i].LeftWaypoint.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act));

                        if (path != null) {

                            if (path[path.Count - 1].PathPrice <= pointsLeft) {
                                resultCovers.Add(covers[i]);
                            }
                        }
                    }
                } else if ((covers[i].LeftInhabitant != null) && (covers[i].LeftInhabitant != act)) {
                    if ((covers[i].LeftWaypoint != null) && (covers[i].LeftWaypoint.LeftKey >= 0)) {

                        NavigationMesh2D.Waypoint takenCoverPoint = covers[i].LeftWaypoint.Links[covers[i].LeftWaypoint.LeftKey].Other(covers[i].LeftWaypoint);
                        List<NavigationMesh2D.NavigationInstruction> path =
                           act.BattleArena.NavMesh.FindPath(act.CurrentWaypoint.Position, takenCoverPoint.Position, act.Motion, act.BattleArena.SlowControl.ActiveSlows, false, act.BattleArena.GetTakenWaypoints(act), act.BattleArena.GetBlockingWaypoints(act));

                        if (path != null) {

                            takenCovers.Add(covers[i]);

                        }
                    }
                }
            }

        }

        return resultCovers;
    }

    /// <summary>
    /// Keeps the candidate with the largest absolute aim angle that lies strictly between the
    /// weapon's MinAimAngle and MaxAimAngle. If no candidate qualifies, the fields are left as they
    /// were, which after FindCover's reset means no cover. With nextWay set, the angle is measured
    /// from the waypoint linked to the side waypoint, but WaypointPosition still stores the cover's
    /// own side waypoint.
    /// </summary>
    public void SelectBasedOnAngle(List<TBCoverSystemHub> covers, EnemyActor act, Vector3 target, bool nextWay = false) {
        // The best angle starts at 0, so only candidates with a non-zero absolute angle can win.
        float maxAngle = 0;

        if (covers.Count == 0) {
            FoundCover = null;
            WaypointPosition = Vector2.zero;
        }

        Vector2 hip = (Vector2)act.WeaponController.HipBone.position;
        hip.y = act.WeaponController.StraightAimBone.position.y;
        hip -= (Vector2)act.CurrentWaypoint.Position;

        for (int i = 0; i < covers.Count; i++) {

            // Uses the same side rule as the filters, with target already being the raw target
            // position here.
            bool isLeftWay = ((target - covers[i].transform.position).x > 0);

            Vector2 dir = Vector2.zero;
            if (isLeftWay) {
                NavigationMesh2D.Waypoint pointPos = covers[i].LeftWaypoint;
                if (nextWay) {
                    pointPos = pointPos.Links[pointPos.LeftKey].Other(pointPos);
                }
                dir = (Vector2)target - ((Vector2)pointPos.Position + hip);
            } else {
                NavigationMesh2D.Waypoint pointPos = covers[i].RightWaypoint;
                if (nextWay) {
                    pointPos = pointPos.Links[pointPos.RightKey].Other(pointPos);
                }
                dir = (Vector2)target - ((Vector2)pointPos.Position + hip);
            }
            // The actor on a left waypoint faces right, toward the target, and the reverse on the
            // right. Vector2.Angle gives an unsigned 0 to 180 degrees from that facing.
            float angle = Vector2.Angle(isLeftWay ? Vector2.right : Vector2.left, dir);
            // The angle is made negative when aiming downward. For example, dir (3, 3) on the left
            // way gives 45 and dir (3, -3) gives -45. With limits of -30 and 60, only the first is
            // accepted.
            angle = ((dir.y < 0) ? -angle : angle);

            if ((Mathf.Abs(angle) > maxAngle) && ((angle > act.WeaponController.MinAimAngle) && (angle < act.WeaponController.MaxAimAngle))) {
                maxAngle = Mathf.Abs(angle);
                FoundCover = covers[i];
                RightWay = !isLeftWay;
                WaypointPosition = isLeftWay ? FoundCover.LeftWaypoint.Position : FoundCover.RightWaypoint.Position;
            }
        }

    }

    /// <summary>
    /// Picks the candidate whose A* path from the actor's waypoint has the fewest waypoints. Free
    /// covers are scanned first, then occupied ones measured to their neighbouring waypoint. Ties
    /// keep the earlier candidate, so an occupied cover wins only with a strictly shorter path.
    /// Empty or null paths are ignored.
    /// </summary>
    public void SelectBasedOnDistance(List<TBCoverSystemHub> covers, List<TBCoverSystemHub> taken, EnemyActor act, Vector2 target) {
        // The starting bound of 1000 means only paths with fewer than 1000 waypoints can be
        // chosen.
        int waypCount = 1000;
        var takenPoints = act.BattleArena.GetTakenWaypoints(act);
        var blockPoints = act.BattleArena.GetBlockingWaypoints(act);

        for (int i = 0; i < covers.Count; i++) {

            // A positive x difference selects the left waypoint, as in the filters.
            if ((target - (Vector2)covers[i].transform.position).x > 0) {
                List<NavigationMesh2D.Waypoint> path =
                     act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, covers[i].LeftWaypoint.Position, act.Motion, takenPoints, blockPoints);
                if ((path != null) && (path.Count != 0)) {
                    // The comparison is strict, so on equal lengths the first candidate in list
                    // order is kept.
                    if (path.Count < waypCount) {
                        waypCount = path.Count;
                        FoundCover = covers[i];
                        RightWay = false;
                        WaypointPosition = covers[i].LeftWaypoint.Position;
                    }
                }

            } else {
                List<NavigationMesh2D.Waypoint> path =
                      act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, covers[i].RightWaypoint.Position, act.Motion, takenPoints, blockPoints);
                if ((path != null) && (path.Count != 0)) {
                    if (path.Count < waypCount) {
                        waypCount = path.Count;
                        FoundCover = covers[i];
                        RightWay = true;
                        WaypointPosition = covers[i].RightWaypoint.Position;
                    }

                }
            }

        }

        // Occupied covers are reached through the link stored under the side key. A negative key
        // means there is no neighbour, and the cover is skipped.
        for (int i = 0; i < taken.Count; i++) {

            if ((target - (Vector2)taken[i].transform.position).x > 0) {
                NavigationMesh2D.Waypoint prePoint = taken[i].LeftWaypoint;
                // This check comes before indexing Links, which needs a valid key.
                if (prePoint.LeftKey < 0) {
                    continue;
                }
                NavigationMesh2D.Waypoint takenPoint = prePoint.Links[prePoint.LeftKey].Other(prePoint);
                List<NavigationMesh2D.Waypoint> path =
                     act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, takenPoint.Position, act.Motion, takenPoints, blockPoints);
                if ((path != null) && (path.Count != 0)) {
                    if (path.Count < waypCount) {
                        waypCount = path.Count;
                        FoundCover = taken[i];
                        RightWay = false;
                        WaypointPosition = taken[i].LeftWaypoint.Position;
                    }
                }

            } else {
                NavigationMesh2D.Waypoint prePoint = taken[i].RightWaypoint;
                if (prePoint.RightKey < 0) {
                    continue;
                }
                NavigationMesh2D.Waypoint takenPoint = prePoint.Links[prePoint.RightKey].Other(prePoint);
                List<NavigationMesh2D.Waypoint> path =
                      act.BattleArena.NavMesh.AStar(act.CurrentWaypoint.Position, takenPoint.Position, act.Motion, takenPoints, blockPoints);
                if ((path != null) && (path.Count != 0)) {
                    if (path.Count < waypCount) {
                        waypCount = path.Count;
                        FoundCover = taken[i];
                        RightWay = true;
                        WaypointPosition = takenPoint.Position;
                    }

                }
            }
        }
    }

    /// <summary>
    /// Picks the candidate whose shooting position, the waypoint plus the aim offset, lies furthest
    /// from the target. For a free side or one held by act, the side waypoint is used. For a side
    /// held by another actor, the linked neighbouring waypoint is used. WaypointPosition stores the
    /// waypoint without the offset.
    /// </summary>
    public void SelectFurthest(List<TBCoverSystemHub> covers, EnemyActor act, Vector3 target) {
        // Any positive distance beats the starting 0, so a non-empty list normally yields a cover.
        // On equal distances the earlier candidate is kept.
        float maxDistance = 0;

        Vector2 hip = (Vector2)act.WeaponController.HipBone.position;
        hip.y = act.WeaponController.StraightAimBone.position.y;
        hip -= (Vector2)act.CurrentWaypoint.Position;

        for (int i = 0; i < covers.Count; i++) {

            // Uses the same side rule as the other stages.
            bool isLeftWay = ((target - covers[i].transform.position).x > 0);

            Vector2 pos = Vector2.zero;
            Vector2 posClear = Vector2.zero;
            // This repeats the free-or-occupied choice from the filters, so the spot measured here
            // is the one the filters checked.
            if (!isLeftWay) {
                if ((covers[i].RightInhabitant == null) || (covers[i].RightInhabitant == act)) {
                    if (covers[i].RightWaypoint != null) {
                        pos = covers[i].RightWaypoint.Position + hip;
                        posClear = covers[i].RightWaypoint.Position;
                    }
                } else if ((covers[i].RightInhabitant != null) && (covers[i].RightInhabitant != act)) {
                    if ((covers[i].RightWaypoint != null) && (covers[i].RightWaypoint.RightKey >= 0)) {
                        NavigationMesh2D.Waypoint takenCoverPoint = covers[i].RightWaypoint.Links[covers[i].RightWaypoint.RightKey].Other(covers[i].RightWaypoint);
                        pos = takenCoverPoint.Position + hip;
                        posClear = takenCoverPoint.Position;
                    }
                }

            } else {
                if ((covers[i].LeftInhabitant == null) || (covers[i].LeftInhabitant == act)) {
                    if (covers[i].LeftWaypoint != null) {
                        pos = covers[i].LeftWaypoint.Position + hip;
                        posClear = covers[i].LeftWaypoint.Position;
                    }
                } else if ((covers[i].LeftInhabitant != null) && (covers[i].LeftInhabitant != act)) {
                    if ((covers[i].LeftWaypoint != null) && (covers[i].LeftWaypoint.LeftKey >= 0)) {
                        NavigationMesh2D.Waypoint takenCoverPoint = covers[i].LeftWaypoint.Links[covers[i].LeftWaypoint.LeftKey].Other(covers[i].LeftWaypoint);
                        pos = takenCoverPoint.Position + hip;
                        posClear = takenCoverPoint.Position;
                    }
                }

            }

            // Distance is measured in two dimensions from the shooting position to the lifted
            // target.
            Vector2 dir = (Vector2)target - pos;
            if (dir.magnitude > maxDistance) {
                FoundCover = covers[i];
                RightWay = !isLeftWay;
                WaypointPosition = posClear;
                maxDistance = dir.magnitude;
            }

        }
    }

    #region VariableUserMethods
    /// <summary>
    /// Each getter adds this node's index to the tree's LastUsedNodes. This node has no bool, int
    /// or float output, so those getters return fixed values.
    /// </summary>
    public bool GetBool(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(this.SerializationIndex);
        return false;
    }

    public int GetInt(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(this.SerializationIndex);
        return -1;
    }

    public float GetFloat(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(this.SerializationIndex);
        return -1;
    }

    /// <summary>
    /// Runs a fresh recorded search on every call. Index 0 gives the cover hub's own position, and
    /// index 1 gives the waypoint on the side RightWay points to. Any other index, a missing target
    /// or a failed search gives zero.
    /// </summary>
    public Vector2 GetVector(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(this.SerializationIndex);
        if (TargetObject.Ancestor.Node == null) {
            Debug.Log(this.NodeName + " misses Target object Input.");
            return Vector2.zero;
        }

        GameObject target = (TargetObject.Ancestor.Node as IVariableOutput).GetObject(TargetObject.Ancestor.Index, actor);
        FindCover(actor, target);
        // This is the hub's transform position, not the waypoint stored in WaypointPosition.
        if (index == 0) {
            return (FoundCover != null) ? (Vector2)FoundCover.transform.position : Vector2.zero;
        }

        // The waypoint is looked up again through RightWay, so for a left-side pick from a
        // neighbouring waypoint it returns the cover's own side waypoint.
        if (index == 1) {
            return (FoundCover != null) ? RightWay ? FoundCover.RightWaypoint.Position : FoundCover.LeftWaypoint.Position : Vector2.zero;
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Runs a fresh recorded search and returns the chosen cover's GameObject, or null if there is
    /// no target or no cover was found. The index is ignored.
    /// </summary>
    public GameObject GetObject(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(this.SerializationIndex);
        if (TargetObject.Ancestor.Node == null) {
            Debug.Log(this.NodeName + " misses Target object Input.");
            return null;
        }

        GameObject target = (TargetObject.Ancestor.Node as IVariableOutput).GetObject(TargetObject.Ancestor.Index, actor);
        FindCover(actor, target);
        return (FoundCover != null) ? FoundCover.gameObject : null;
    }

    /// <summary>
    /// Does not search. It returns the name of the cover found by the most recent search, or an
    /// empty string when there is none.
    /// </summary>
    public string GetString(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(this.SerializationIndex);
        return (FoundCover != null) ? FoundCover.name : System.String.Empty;
    }

    /// <summary>
    /// This node takes no inputs of these types, so these overloads ignore their values and record
    /// nothing.
    /// </summary>
    public void SetInput(int ind, bool inp, EnemyActor act) {
    }

    public void SetInput(int ind, int inp, EnemyActor act) {
    }

    public void SetInput(int ind, float inp, EnemyActor act) {
    }

    public void SetInput(int ind, Vector2 inp, EnemyActor act) {
    }

    public void SetInput(int ind, string inp, EnemyActor act) {
    }

    /// <summary>
    /// Runs a recorded search with the given object as the target, whatever ind is, and leaves the
    /// result in the shared fields for later reads.
    /// </summary>
    public void SetInput(int ind, GameObject inp, EnemyActor act) {
        ParentTree.LastUsedNodes.Add(this.SerializationIndex);
        FindCover(act, inp);
    }
    #endregion
}
