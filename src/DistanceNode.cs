using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node with two variable inputs (index 0 and 1), one flow input and one float output that can
/// feed many inputs.
/// </summary>
public class DistanceNode : NodeBase, IVariableInput, IVariableOutput, IFlowInput {

    #region Attributes

    /// <summary>
    /// Holds at most one ancestor link, which points to an output flow knob of another node.
    /// </summary>
    public InputFlowKnob FlowInput;
    /// <summary>
    /// Input index 0 in ClickIndex, RemoveConnection, GetHandleRect and serialization; its Type is
    /// whatever output type it was connected to, or Void when unlinked.
    /// </summary>
    public InputVariableKnob VarInput1;
    public InputVariableKnob VarInput2;

    /// <summary>
    /// Its Successors list may hold many links, each naming another node and that node's input
    /// index.
    /// </summary>
    public OutputVariableKnob VarOutput;

    #endregion

    #region Constructor

    /// <summary>
    /// Places the window at pos with a fixed 280 by 100 size. ClickIndex starts at -1 until a knob
    /// click sets it.
    /// </summary>
    public DistanceNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id) {
        NodeName = "Distance Node";
        WindowSize = new Rect(pos.x, pos.y, 280, 100);

        // initialize knobs
        VarInput1 = new InputVariableKnob();
        VarInput2 = new InputVariableKnob();
        VarOutput = new OutputVariableKnob();
        FlowInput = new InputFlowKnob();

        VarKnobTexture = varTex;
        FlowKnobTexture = flowTex;

        ClickIndex = -1;

        // The output is always a float; FixVariableTypes sets this again after the base class
        // adjusts types.
        VarOutput.Type = VarTypes.Float;
    }

    #endregion

    #region Interface

    #region IVariableNode

    /// <summary>
    /// The array order must match the click indices, so VariableInputs[0] is VarInput1 and
    /// VariableInputs[1] is VarInput2; AssignNode indexes it with ClickIndex.
    /// </summary>
    public InputVariableKnob[] VariableInputs {
        get { return new InputVariableKnob[] { VarInput1, VarInput2 }; }
    }

    public OutputVariableKnob[] VariableOutputs {
        get { return new OutputVariableKnob[] { VarOutput }; }
    }

    public Texture2D VarKnobTexture { get; set; }

    public Texture2D FlowKnobTexture { get; set; }

    #endregion

    #region IFlowInput

    public InputFlowKnob InputFlow {
        get { return FlowInput; }
    }

    #endregion

    #endregion

    #region Functions

    #region NodeBase

    /// <summary>
    /// Knob areas are stored relative to the window, so the mouse position is shifted by the window
    /// origin first. For example, a mouse at (350, 220) with the window at (300, 200) is tested as
    /// (50, 20). Knobs are tested in the order input 1, input 2, flow input, and the first hit
    /// wins.
    /// </summary>
    public override bool CheckInputKnobClick(Vector2 mousePos) {
        Vector2 interactionPos = mousePos;
        interactionPos.x -= WindowSize.x;
        interactionPos.y -= WindowSize.y;

        if (VarInput1.InteractArea.Contains(interactionPos)) {
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 0;
            return true;
        } else if (VarInput2.InteractArea.Contains(interactionPos)) {
            ClickType = ClickedKnobType.InputVariable;
            ClickIndex = 1;
            return true;
        } else if (FlowInput.InteractArea.Contains(interactionPos)) {
            ClickType = ClickedKnobType.InputFlow;
            ClickIndex = 0;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Check if output knob was clicked
    /// </summary>
    /// <param name="mousePos">Position of mouse</param>
    /// <returns>True if knob was clickeed</returns>
    public override bool CheckOutputKnobClick(Vector2 mousePos) {
        // Uses the same window-relative shift as CheckInputKnobClick. Only the single variable
        // output is tested, so ClickIndex is always 0 on a hit.
        Vector2 interactionPos = mousePos;
        interactionPos.x -= WindowSize.x;
        interactionPos.y -= WindowSize.y;

        if (VarOutput.InteractArea.Contains(interactionPos)) {
            ClickType = ClickedKnobType.OutputVariable;
            Debug.Log("Click");
            ClickIndex = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Both this node and node must already have ClickType and ClickIndex set by their click
    /// checks. The branch taken depends on which of this node's knobs was clicked, and the link is
    /// made only if node's clicked knob is of the opposite kind.
    /// </summary>
    public override void AssignNode(NodeBase node) {
        if (ClickType == ClickedKnobType.InputVariable) {
            // clicked input, can only connect to output
            if (node.ClickType != ClickedKnobType.OutputVariable)
                return;

            ConnectionInfo info = new ConnectionInfo(ClickedKnobType.OutputVariable, node.ClickIndex, node);
            // Asks the source node for the type of its clicked output. Only GameObject, Vector and
            // String sources are accepted, because GetDistance can turn only these into a point.
            VarTypes inputType = node.InputType(info);
            if (inputType != VarTypes.GameObject && inputType != VarTypes.Vector && inputType != VarTypes.String)
                return;

            // remove last connection
            if (VariableInputs[ClickIndex].Ancestor.Node != null)
                RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);

            // Any previous link was removed just above, so the input keeps a single ancestor. The
            // input then takes the source's type, which decides how GetDistance reads it.
            VariableInputs[ClickIndex].Ancestor = info;
            VariableInputs[ClickIndex].Type = inputType;
            // Calls back into the source so it can record this input as its successor, with this
            // node's ClickType still set to InputVariable.
            node.AssignNode(this);
        } else if (ClickType == ClickedKnobType.OutputVariable) {
            // clicked output, can only connect to input
            if (node.ClickType != ClickedKnobType.InputVariable)
                return;

            // Outputs fan out, so the new link is appended and no earlier successor is removed.
            VarOutput.Successors.Add(new ConnectionInfo(ClickedKnobType.InputVariable, node.ClickIndex, node));
        } else if (ClickType == ClickedKnobType.InputFlow) {
            // clicked input flow, can only connect to output flow
            if (node.ClickType != ClickedKnobType.OutputFlow)
                return;

            // The flow input, like the variable inputs, drops its old ancestor before taking a new
            // one.
            if (FlowInput.Ancestor.Node != null)
                RemoveConnection(new ConnectionInfo(ClickType, ClickIndex, this), ConnectionInfo.zero);

            FlowInput.Ancestor = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
            node.AssignNode(this);
        }
    }

    /// <summary>
    /// info names this node's knob and index. For the output, auxInfo.Index picks which input of
    /// info.Node to unlink. The return value is the link that was removed, or a default
    /// ConnectionInfo when nothing was linked.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo) {
        ConnectionInfo successor = new ConnectionInfo();
        if (info.ConnectionType == ClickedKnobType.InputVariable) {
            if (info.Index == 0) {
                // remove input 1
                if (VarInput1.Ancestor.Node == null)
                    return successor;

                // The ancestor is told to drop its link to this node first, while Ancestor.Node is
                // still set. The original info is passed as auxInfo so the ancestor can match this
                // input's index, in the same way this class's output branch does.
                VarInput1.Ancestor.Node.RemoveConnection(new ConnectionInfo(VarInput1.Ancestor.ConnectionType, VarInput1.Ancestor.Index, this), info);
                successor = VarInput1.Ancestor;
                VarInput1.Ancestor.Node = null;
                // An unlinked input goes back to Void, so a later GetDistance read would give no
                // point for it.
                VarInput1.Type = VarTypes.Void;
            } else if (info.Index == 1) {
                // remove input 2
                if (VarInput2.Ancestor.Node == null)
                    return successor;

                VarInput2.Ancestor.Node.RemoveConnection(new ConnectionInfo(VarInput2.Ancestor.ConnectionType, VarInput2.Ancestor.Index, this), info);
                successor = VarInput2.Ancestor;
                VarInput2.Ancestor.Node = null;
                VarInput2.Type = VarTypes.Void;
            }
        } else if (info.ConnectionType == ClickedKnobType.OutputVariable) {
            // remove output
            for (int i = 0; i < VarOutput.Successors.Count; i++) {
                // A successor matches only when both the node and the input index match, so links
                // to other inputs of the same node stay in place.
                if (VarOutput.Successors[i].Node == info.Node) {
                    if (VarOutput.Successors[i].Index == auxInfo.Index) {
                        // lose output node reference
                        successor = VarOutput.Successors[i];
                        VarOutput.Successors.RemoveAt(i);
                        // Steps back after RemoveAt so the entry that moved into slot i is still
                        // checked.
                        i--;
                    }
                }
            }
        } else if (info.ConnectionType == ClickedKnobType.InputFlow) {
            // remove flow input
            if (InputFlow.Ancestor.Node == null)
                return successor;

            // Mirrors the variable-input branch: the ancestor's flow output is unlinked before the
            // local reference is cleared.
            InputFlow.Ancestor.Node.RemoveConnection(new ConnectionInfo(InputFlow.Ancestor.ConnectionType, InputFlow.Ancestor.Index, this), info);
            successor = InputFlow.Ancestor;
            InputFlow.Ancestor.Node = null;
        }
        return successor;
    }

    /// <summary>
    /// Returns the knob's area in editor coordinates. An unknown type, or an input index other than
    /// 0 or 1, falls through to the base class.
    /// </summary>
    public override Rect GetHandleRect(ClickedKnobType type, int ind) {
        if (type == ClickedKnobType.InputVariable) {
            if (ind == 0) {
                return TransformToGlobal(VarInput1.InteractArea);
            } else if (ind == 1) {
                return TransformToGlobal(VarInput2.InteractArea);
            }
        } else if (type == ClickedKnobType.OutputVariable) {
            return TransformToGlobal(VarOutput.InteractArea);
        } else if (type == ClickedKnobType.InputFlow) {
            return TransformToGlobal(FlowInput.InteractArea);
        }
        return base.GetHandleRect(type, ind);
    }

    /// <summary>
    /// Always reports Float, whatever info says, because this node's only output carries the
    /// distance. Other nodes call this to learn which type they receive from it.
    /// </summary>
    public override VarTypes InputType(ConnectionInfo info) {
        return VarTypes.Float;
    }

    /// <summary>
    /// The input branches of RemoveConnection never read info.Node, so null is passed for it here.
    /// </summary>
    public override void DisconnectAll() {
        // input 1
        if (VarInput1.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0, null), ConnectionInfo.zero);

        // input 2
        if (VarInput2.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 1, null), ConnectionInfo.zero);

        // input flow
        if (FlowInput.Ancestor.Node != null)
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, 0, null), ConnectionInfo.zero);

        if (VarOutput.Successors.Count > 0) {
            // Each successor is asked to drop its input link. If the successor calls back into
            // RemoveConnection, as this class's own input branch does, the matching entry leaves
            // Successors during the loop; walking backwards keeps the remaining indices valid.
            for (int i = VarOutput.Successors.Count - 1; i >= 0; i--) {
                ConnectionInfo info = VarOutput.Successors[i];
                info.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, info.Index, this), ConnectionInfo.zero);
            }
        }
    }

    #region Serialization

    /// <summary>
    /// Serializes node
    /// </summary>
    /// <returns>Serialized node data</returns>
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode() {
        // Links are stored as the other node's SerializationIndex plus connection type and index,
        // not as object references.
        BehaviourTreeScriptableObject.Node_Serialized copy = base.SerializeNode();

        // variable inputs
        copy.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[2];

        copy.VariableInputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(VarInput1.InteractArea, VarInput1.Type);
        if (VarInput1.Ancestor.Node != null)
            copy.VariableInputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VarInput1.Ancestor.Node.SerializationIndex, VarInput1.Ancestor.ConnectionType, VarInput1.Ancestor.Index));

        copy.VariableInputs[1] = new BehaviourTreeScriptableObject.IO_Serialized(VarInput2.InteractArea, VarInput2.Type);
        if (VarInput2.Ancestor.Node != null)
            copy.VariableInputs[1].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VarInput2.Ancestor.Node.SerializationIndex, VarInput2.Ancestor.ConnectionType, VarInput2.Ancestor.Index));

        // flow input
        copy.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
        // The flow input carries no value, so it is saved with the Void type.
        if (FlowInput.Ancestor.Node != null)
            copy.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index));

        // variable outputs
        copy.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[1];

        // Every successor link is written, so the list keeps its fan-out and order.
        copy.VariableOutputs[0] = new BehaviourTreeScriptableObject.IO_Serialized(VarOutput.InteractArea, VarOutput.Type);
        for (int i = 0; i < VarOutput.Successors.Count; i++)
            copy.VariableOutputs[0].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VarOutput.Successors[i].Node.SerializationIndex, VarOutput.Successors[i].ConnectionType, VarOutput.Successors[i].Index));

        copy.ClassType = 5;
        return copy;
    }

    /// <summary>
    /// nodes must be indexed by serialization index and must already hold every node, because links
    /// are resolved by direct lookup. For each input, only the first saved link is read, since
    /// inputs keep one ancestor.
    /// </summary>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes) {
        base.DeserializeClass(data, nodes);

        // variable inputs
        VarInput1.InteractArea = data.VariableInputs[0].InteractArea;
        VarInput1.Type = data.VariableInputs[0].VarType;
        if (data.VariableInputs[0].NodeIndices.Count > 0) {
            VarInput1.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            VarInput1.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
            VarInput1.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
        }

        VarInput2.InteractArea = data.VariableInputs[1].InteractArea;
        VarInput2.Type = data.VariableInputs[1].VarType;
        if (data.VariableInputs[1].NodeIndices.Count > 0) {
            VarInput2.Ancestor.Node = nodes[data.VariableInputs[1].NodeIndices[0].NodeId];
            VarInput2.Ancestor.ConnectionType = data.VariableInputs[1].NodeIndices[0].ConnectionType;
            VarInput2.Ancestor.Index = data.VariableInputs[1].NodeIndices[0].Index;
        }

        // flow input
        FlowInput.InteractArea = data.FlowInput.InteractArea;
        if (data.FlowInput.NodeIndices.Count > 0) {
            FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
            FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
            FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
        }


        // variable outputs
        VarOutput.InteractArea = data.VariableOutputs[0].InteractArea;
        VarOutput.Type = data.VariableOutputs[0].VarType;

        // Successors are appended to the existing list rather than replacing it.
        for (int i = 0; i < data.VariableOutputs[0].NodeIndices.Count; i++)
            VarOutput.Successors.Add(new ConnectionInfo(data.VariableOutputs[0].NodeIndices[i].ConnectionType, data.VariableOutputs[0].NodeIndices[i].Index, nodes[data.VariableOutputs[0].NodeIndices[i].NodeId]));
    }

    #endregion

    #region Execution

    /// <summary>
    /// The distance is computed only when there is a successor to receive it and both inputs are
    /// linked. It is computed once, then pushed as a float to each successor's input index. Control
    /// then continues with the base instructions.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor) {
        if (VarOutput.Successors.Count > 0) {
            if (VarInput1.Ancestor.Node != null && VarInput2.Ancestor.Node != null) {
                float dif = GetDistance(actor);
                for (int oI = 0; oI < VarOutput.Successors.Count; oI++) {
                    (VarOutput.Successors[oI].Node as IVariableInput).SetInput(VarOutput.Successors[oI].Index, dif, actor);
                }
            }
        }
        return base.GetInstructions(actor);
    }

    /// <summary>
    /// Get display string for purposes of user readability and data visualisation
    /// </summary>
    /// <param name="type">Type to interact with string</param>
    /// <returns>String representation</returns>
    public string GetLabelString(VarTypes type) {
        // Lists the accepted input types and bolds the current one with rich-text tags. For
        // example, Vector gives "<b>Vector2</b>, GameObject, String"; any other type bolds
        // nothing.
        switch (type) {
            case VarTypes.GameObject:
                return "Vector2, <b>GameObject</b>, String";

            case VarTypes.String:
                return "Vector2, GameObject, <b>String</b>";

            case VarTypes.Vector:
                return "<b>Vector2</b>, GameObject, String";
        }
        return "Vector2, GameObject, String";
    }

    /// <summary>
    /// Returns -1 when either input is unlinked; a real distance is never negative, so -1 works as
    /// a marker. An input whose Type matches no case stays at (0, 0). For example, points (3, 4)
    /// and (0, 0) give a distance of 5.
    /// </summary>
    public float GetDistance(EnemyActor actor) {
        if (VarInput1.Ancestor.Node == null || VarInput2.Ancestor.Node == null)
            return -1;

        Vector2 vector1 = Vector2.zero;
        Vector2 vector2 = Vector2.zero;
        switch (VarInput1.Type) {
            case VarTypes.Vector:
                vector1 = (VarInput1.Ancestor.Node as IVariableOutput).GetVector(VarInput1.Ancestor.Index, actor);
                break;
            case VarTypes.GameObject:
                GameObject go = (VarInput1.Ancestor.Node as IVariableOutput).GetObject(VarInput1.Ancestor.Index, actor);
                // The transform's 3D position is narrowed to a Vector2, so its z value is dropped.
                vector1 = go.transform.position;
                break;
            case VarTypes.String:
                string name = (VarInput1.Ancestor.Node as IVariableOutput).GetString(VarInput1.Ancestor.Index, actor);
                // A string input is treated as a waypoint name and looked up in the actor's battle
                // arena navigation mesh.
                NavigationMesh2D.Waypoint wp = actor.BattleArena.NavMesh.GetWaypointByName(name);
                vector1 = wp.Position;
                break;
        }

        switch (VarInput2.Type) {
            case VarTypes.Vector:
                vector2 = (VarInput2.Ancestor.Node as IVariableOutput).GetVector(VarInput2.Ancestor.Index, actor);
                break;
            case VarTypes.GameObject:
                GameObject go = (VarInput2.Ancestor.Node as IVariableOutput).GetObject(VarInput2.Ancestor.Index, actor);
                vector2 = go.transform.position;
                break;
            case VarTypes.String:
                string name = (VarInput2.Ancestor.Node as IVariableOutput).GetString(VarInput2.Ancestor.Index, actor);
                NavigationMesh2D.Waypoint wp = actor.BattleArena.NavMesh.GetWaypointByName(name);
                vector2 = wp.Position;
                break;
        }

        return (vector1 - vector2).magnitude;
    }

    /// <summary>
    /// Used by SetInput when one point is pushed in and the other is pulled.
    /// </summary>
    public float GetDistance(Vector2 input1, Vector2 input2) {
        return (input1 - input2).magnitude;
    }

    /// <summary>
    /// Resolves one input to a point with the same type rules as GetDistance. Callers check that
    /// the ancestor is linked first; types with no case give (0, 0).
    /// </summary>
    private Vector2 GetInputPoint(InputVariableKnob input, EnemyActor actor) {
        IVariableOutput source = input.Ancestor.Node as IVariableOutput;
        switch (input.Type) {
            case VarTypes.Vector:
                return source.GetVector(input.Ancestor.Index, actor);
            case VarTypes.GameObject:
                return source.GetObject(input.Ancestor.Index, actor).transform.position;
            case VarTypes.String:
                return actor.BattleArena.NavMesh.GetWaypointByName(source.GetString(input.Ancestor.Index, actor)).Position;
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Runs the base adjustment first, then forces the output back to Float.
    /// </summary>
    public override void FixVariableTypes() {
        base.FixVariableTypes();
        VarOutput.Type = VarTypes.Float;
    }

    #endregion

    #endregion

    #region IVariableNode

    #region Output

    /// <summary>
    /// Every getter records this node's serialization index in ParentTree.LastUsedNodes, even the
    /// getters for types this node does not produce. Those getters return default values, and index
    /// is ignored because there is one output.
    /// </summary>
    public bool GetBool(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        return false;
    }

    public int GetInt(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        // Rounds the float distance with Mathf.RoundToInt, which rounds halves to the even
        // integer, so 2.5 gives 2 and 3.5 gives 4. The -1 marker stays -1.
        return Mathf.RoundToInt(GetDistance(actor));
    }

    public float GetFloat(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        return GetDistance(actor);
    }

    public Vector2 GetVector(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        return Vector2.zero;
    }

    public GameObject GetObject(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        return null;
    }

    public string GetString(int index, EnemyActor actor) {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        return string.Empty;
    }

    #endregion

    #region Input

    /// <summary>
    /// Only vector pushes are handled; pushes of every other type are ignored.
    /// </summary>
    public void SetInput(int ind, bool inp, EnemyActor act) {
        return;
    }

    public void SetInput(int ind, int inp, EnemyActor act) {
        return;
    }

    public void SetInput(int ind, float inp, EnemyActor act) {
        return;
    }

    /// <summary>
    /// When a vector is pushed into input 0 or 1, the other point is pulled from its ancestor
    /// according to that input's type, or the distance is -1 if it is not connected. The
    /// recomputed distance is then forwarded to all successors. Pushes of other types are ignored.
    /// </summary>
    public void SetInput(int ind, Vector2 inp, EnemyActor act) {
        // Records both the use and the variable state before computing, so they are logged even
        // when no successor exists.
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        ParentTree.RecordVariableState(SerializationIndex, act);

        // dif starts at 0, so a push to an index other than 0 or 1 forwards 0. For example,
        // pushing (6, 8) into input 0 while input 2 is a linked Vector ancestor giving (0, 0)
        // forwards 10.
        float dif = 0;
        if (ind == 0) {
            dif = VarInput2.Ancestor.Node == null ? -1 : GetDistance(inp, GetInputPoint(VarInput2, act));
        } else if (ind == 1) {
            dif = VarInput1.Ancestor.Node == null ? -1 : GetDistance(GetInputPoint(VarInput1, act), inp);
        }

        for (int oI = 0; oI < VarOutput.Successors.Count; oI++) {
            (VarOutput.Successors[oI].Node as IVariableInput).SetInput(VarOutput.Successors[oI].Index, dif, act);
        }
    }

    /// <summary>
    /// String pushes are ignored, even though a string link is accepted as an input.
    /// </summary>
    public void SetInput(int ind, string inp, EnemyActor act) {
        return;
    }

    public void SetInput(int ind, GameObject inp, EnemyActor act) {
        return;
    }

    #endregion

    #endregion

    #endregion

}
