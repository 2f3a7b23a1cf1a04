using UnityEngine;
using System;
using System.Collections.Generic;

public class BehaviourTreeScriptableObject : ScriptableObject, ISerializationCallbackReceiver {

    [Serializable]
    public class TreeVariable
    {
        public bool DefaultVariable;
        public string VarName;
        public NodeBase.VarTypes VariableType;
        public int DefaultInt;
	    public bool DefaultBool;
        public float DefaultFloat;
        public Vector2 DefaultVector;
        public string DefaultString;
        public GameObject DefaultGameObject;

        /// <summary>
        /// Builds a snapshot of one actor memory entry; the result is not marked as a default
        /// variable.
        /// </summary>
        public static TreeVariable Convert(string name, EnemyActor.VarBase vb)
        {
            return new TreeVariable()
            {
                VarName = name,
                VariableType = vb.Type,
                DefaultInt = vb.Int,
                DefaultBool = vb.Bool,
                DefaultFloat = vb.Float,
                DefaultVector = vb.Vector,
                DefaultString = vb.Str,
                DefaultGameObject = vb.GO
            };
        }
    }

    public string Name;
    public List<TreeVariable> Variables;
    [HideInInspector]
    public Texture2D VarKnobTex;
    [HideInInspector]
    public Texture2D FlowKnobTex;
    /// <summary>
    /// Nodes and Root are rebuilt from SerializedNodes after every deserialization; they are not
    /// stored directly.
    /// </summary>
    [NonSerialized]
    public List<NodeBase> Nodes;
    [NonSerialized]
    public RootNode Root;

    [SerializeField]
    private List<Node_Serialized> SerializedNodes;

    [Serializable]
    public class Connection_Serialized
    {
        public int NodeId;
        public NodeBase.ClickedKnobType ConnectionType;
        public int Index;

        public Connection_Serialized() { }
        public Connection_Serialized(int id, NodeBase.ClickedKnobType con, int ind) { NodeId = id; ConnectionType = con; Index = ind; }
    }

    [Serializable]
    public class IO_Serialized
    {
        public Rect InteractArea;
        public NodeBase.VarTypes VarType;
        public List<Connection_Serialized> NodeIndices;

        public IO_Serialized()
        {
            VarType = NodeBase.VarTypes.Void;
            NodeIndices = new List<Connection_Serialized>();
        }

        public IO_Serialized(Rect area, NodeBase.VarTypes varType = NodeBase.VarTypes.Void)
        {
            NodeIndices = new List<Connection_Serialized>();
            InteractArea = area;
            VarType = varType;
        }
    }

    /// <summary>
    /// Node_Serialized.ClassType ids, as DeserializeClasses reads them back.
    /// </summary>
    public enum NodeType
    {
        RootNode = 1,
        VariableAccesNode = 2,
        ComparisonNode = 3,
        VariableAssignNode = 4,
        DistanceNode = 5,
        MoveNode = 6,
        ShootNode = 7,
        SeekCoverNode = 8,
        SensePlayerNode = 9,
        ConstantNode = 10,
        GetInRangeNode = 11,
        EvaluatePathNode = 12,
        SpecialActionNode = 13,
        PassActionNode = 14,
        ConversionNode = 15,
        GetNextToWaypointNode = 16,
        MeleeAttackNode = 17,
        FlowUnifiyNode = 18,
        ArithmeticOperationsNode = 19,
        MiteJumpSolverNode = 20,
        StandingNextToPlayerNode = 21,
        SearchForMeleeTargetNode = 22,
        GetDemolisherActionsNode = 23,
        ExtractActorInfoNode = 24,
        CurrentActorVariableNode = 25,
        ThrowDynamiteActionNode = 26,
        FlyerSearchNode = 27,
        RandomMovementNode = 28,
        BossSpecialActionNode = 29,
        SingleDynamiteTargetingNode = 30,
        CanUseBossTableActionNode = 31,
        VanessaFanTargetingNode = 32,
    }

    [Serializable]
    public class Node_Serialized
    {
        public Vector2 WindowPos;
        public IO_Serialized FlowInput;
        public IO_Serialized SecondaryFlowInput;
        public IO_Serialized[] VariableInputs;
        public IO_Serialized[] FlowOutputs;
        public IO_Serialized[] VariableOutputs;

        public ComparisonNode.ComparisonType ComparisonType;

        public int ClassType;
        public int SelectedPopup;
        public EnemyActor.VarBase Values;
    }

    /// <summary>
    /// Maps a node index to the actor's variables recorded when that node ran; cleared at the start
    /// of each tree evaluation.
    /// </summary>
    public List<int> LastUsedNodes = new List<int>();
    public Dictionary<int, List<TreeVariable>> VariableStates = new Dictionary<int, List<TreeVariable>>();

    // maintained between frames if the tree is suspending a node
    public List<int> PauseList = new List<int>();

    /// <summary>
    /// Reinitializes the pause list.
    /// </summary>
    public void InitializeTree()
    {
        // Must be called before a run begins so no suspended node from a previous run is resumed.
        if (PauseList != null) { PauseList.Clear(); }
        else { PauseList = new List<int>(); }
    }

    /// <summary>
    /// Processes a behaviour tree.
    /// </summary>
    /// <param name="actor">A reference to the actor.</param>
    /// <returns>The instructions produced by the tree.</returns>
    public List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        // Recorded variable states belong to a single pass and are dropped before each new one.
        VariableStates.Clear();
        return Root.GetInstructions(actor);
    }

    /// <summary>
    /// Records all the variables contained in the actor and attaches it to the current iteration node.
    /// </summary>
    /// <param name="nodeIndex">Index of the node of which to record the variables of.</param>
    /// <param name="act">A reference to the actor.</param>
    public void RecordVariableState(int nodeIndex, EnemyActor act)
    {
        List<TreeVariable> varState = new List<TreeVariable>();
        foreach (KeyValuePair<string, EnemyActor.VarBase> vb in act.Memory)
        {
            varState.Add(TreeVariable.Convert(vb.Key, vb.Value));
        }

        // Recording the same node twice in one pass keeps only the latest snapshot.
        if (VariableStates.ContainsKey(nodeIndex))
        {
            VariableStates[nodeIndex] = varState;
        }
        else
        {
            VariableStates.Add(nodeIndex, varState);
        }
    }

    #region Variable Functions

    /// <summary>
    /// Checks if the variable's type and name are correct, if not it recreates them.
    /// Mandatory for the AI Controller to work.
    /// </summary>
    /// <param name="name">Variable name</param>
    /// <param name="type">Variable type</param>
    /// <param name="pos">Variable's position in the current tree's variable list</param>
    /// <param name="def">Variable's default value</param>
    public void UpdateMandatoryVariable(string name, NodeBase.VarTypes type, int pos, int def)
    {
        TreeVariable v = GetVariable(name);
        if (v == null)
        {
            // The variable is inserted at pos, which shifts every later variable by one; nodes
            // that select variables by index are adjusted next to keep pointing at the same ones.
            Variables.Insert(pos, new TreeVariable() { DefaultVariable = true, VarName = name, VariableType = type, DefaultInt = def });
            IncreaseVariablePositionInTree(pos);
        }
        else
        {
            // An existing variable keeps its position and default value; only its type is
            // corrected.
            v.VariableType = type;
        }
    }

    /// <summary>
    /// Checks if the variable's type and name are correct, if not it recreates them.
    /// Mandatory for the AI Controller to work.
    /// </summary>
    /// <param name="name">Variable name</param>
    /// <param name="type">Variable type</param>
    /// <param name="pos">Variable's position in the current tree's variable list</param>
    /// <param name="def">Variable's default value</param>
    public void UpdateMandatoryVariable(string name, NodeBase.VarTypes type, int pos, float def)
    {
        TreeVariable v = GetVariable(name);
        if (v == null)
        {
            Variables.Insert(pos, new TreeVariable() { DefaultVariable = true, VarName = name, VariableType = type, DefaultFloat = def });
            IncreaseVariablePositionInTree(pos);
        }
        else
        {
            v.VariableType = type;
        }
    }

    /// <summary>
    /// Checks if the variable's type and name are correct, if not it recreates them.
    /// Mandatory for the AI Controller to work.
    /// </summary>
    /// <param name="name">Variable name</param>
    /// <param name="type">Variable type</param>
    /// <param name="pos">Variable's position in the current tree's variable list</param>
    /// <param name="def">Variable's default value</param>
    public void UpdateMandatoryVariable(string name, NodeBase.VarTypes type, int pos, bool def)
    {
        TreeVariable v = GetVariable(name);
        if (v == null)
        {
            Variables.Insert(pos, new TreeVariable() { DefaultVariable = true, VarName = name, VariableType = type, DefaultBool = def });
            IncreaseVariablePositionInTree(pos);
        }
        else
        {
            v.VariableType = type;
        }
    }

    /// <summary>
    /// Checks if the variable's type and name are correct, if not it recreates them.
    /// Mandatory for the AI Controller to work.
    /// </summary>
    /// <param name="name">Variable name</param>
    /// <param name="type">Variable type</param>
    /// <param name="pos">Variable's position in the current tree's variable list</param>
    /// <param name="def">Variable's default value</param>
    public void UpdateMandatoryVariable(string name, NodeBase.VarTypes type, int pos, string def)
    {
        TreeVariable v = GetVariable(name);
        if (v == null)
        {
            Variables.Insert(pos, new TreeVariable() { DefaultVariable = true, VarName = name, VariableType = type, DefaultString = def });
            IncreaseVariablePositionInTree(pos);
        }
        else
        {
            v.VariableType = type;
        }
    }

    /// <summary>
    /// Checks if the variable is in the list.
    /// </summary>
    /// <param name="varName">The variable's name.</param>
    /// <returns>True if it is, false otherwise.</returns>
    public bool ContainsVariable(string varName)
    {
        for(int i = 0; i < Variables.Count; ++i)
        {
            if(Variables[i].VarName == varName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gets a variable by name.
    /// </summary>
    /// <param name="varName">Variable name.</param>
    /// <returns>The variable if found, null otherwise.</returns>
    public TreeVariable GetVariable(string varName)
    {
        for (int i = 0; i < Variables.Count; ++i)
        {
            if (Variables[i].VarName == varName)
            {
                return Variables[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Gets all the variable names in a tree.
    /// </summary>
    /// <returns>The names of the variables, or a single "{Empty}" entry if there are none.</returns>
    public string[] GetVariableNames()
    {
        // An empty tree still returns one "{Empty}" name so popups have an entry to show; that
        // placeholder does not correspond to any variable.
        string[] vars = Variables.Count > 0 ? new string[Variables.Count] : new string[] { "{Empty}" };
        for (int i = 0; i < Variables.Count; ++i)
        {
            vars[i] = Variables[i].VarName;
        }
        return vars;
    }

    /// <summary>
    /// Increase the position of the variables contained in other nodes by a given number.
    /// </summary>
    /// <param name="ind">The node that belongs to the variable that was changed.</param>
    /// <param name="amount">By how much it incremented.</param>
    public void IncreaseVariablePositionInTree(int ind, int amount = 1)
    {
        // Variable nodes store the selected variable as a list index, so inserting at ind moves
        // every selection at or after ind up by amount; e.g. ind 2 and amount 1 change 2 to 3 but
        // leave 1.
        for(int i = 0; i < Nodes.Count; ++i)
        {
            if(Nodes[i] is VariableAccesNode || Nodes[i] is VariableAssignNode)
            {
                if (Nodes[i] is VariableAccesNode)
                {
                    VariableAccesNode vnd = (Nodes[i] as VariableAccesNode);
                    vnd.Selected = vnd.Selected < ind ? vnd.Selected : vnd.Selected + amount;
                }
                else if (Nodes[i] is VariableAssignNode)
                {
                    VariableAssignNode vnd = (Nodes[i] as VariableAssignNode);
                    vnd.Selected = vnd.Selected < ind ? vnd.Selected : vnd.Selected + amount;
                }
            }
        }
    }

    /// <summary>
    /// Decreases the position of the variables contained in other nodes by a given number.
    /// </summary>
    /// <param name="ind">The node that belongs to the variable that was changed.</param>
    /// <param name="amount">By how much it decreased.</param>
    public void DecreaseVariablePositionInTree(int ind, int amount = 1)
    {
        // Mirror of the insert case for removals: selections at or after ind move down by amount,
        // e.g. ind 2 removes turn 4 into 3.
        for (int i = 0; i < Nodes.Count; ++i)
        {
            if (Nodes[i] is VariableAccesNode || Nodes[i] is VariableAssignNode)
            {
                if (Nodes[i] is VariableAccesNode)
                {
                    VariableAccesNode vnd = (Nodes[i] as VariableAccesNode);                    
                    vnd.Selected = vnd.Selected < ind ? vnd.Selected : vnd.Selected - amount;
                }
                else if (Nodes[i] is VariableAssignNode)
                {
                    VariableAssignNode vnd = (Nodes[i] as VariableAssignNode);
                    vnd.Selected = vnd.Selected < ind ? vnd.Selected : vnd.Selected - amount;
                }
            }
        }
    }

    #endregion

    #region Serialize Functions

    /// <summary>
    /// Function called by Unity before the editor serializes the tree instance.
    /// By default it serializes the Nodes and their connections.
    /// </summary>
    public void OnBeforeSerialize()
    {
        if (SerializedNodes == null)
        {
            SerializedNodes = new List<Node_Serialized>();
        }
        else
        {
            SerializedNodes.Clear();
        }

        if (Nodes == null)
        {
            return;
        }

        // Every node gets its list index first so connections can be saved as indices into the
        // same order.
        for (int i = 0; i < Nodes.Count; ++i)
        {
            Nodes[i].SerializationIndex = i;
        }

        for (int i = 0; i < Nodes.Count; ++i)
        {
            // SerializedNodes ends up in the same order as Nodes, which deserialization relies on
            // to pair them.
            var ser = Nodes[i].SerializeNode();
            SerializedNodes.Add(ser);
        }

    }

    /// <summary>
    /// Function called by Unity after the editor deserializes the tree instance.
    /// By default it deserializes the Nodes and their connections.
    /// </summary>
    public void OnAfterDeserialize()
    {
        // All node objects must exist before any connections are restored, because connections
        // refer to other nodes by index.
        DeserializeClasses();

        for (int i = 0; i < Nodes.Count; ++i)
        {
            // The i-th node is matched with the i-th serialized entry, so this relies on every
            // entry creating exactly one node.
            Nodes[i].DeserializeClass(SerializedNodes[i], Nodes);
            Nodes[i].FixVariableTypes();
        }
    }

    /// <summary>
    /// Initializes the node placeholders for deserialization.
    /// </summary>
    public void DeserializeClasses()
    {
        if (Nodes == null)
        {
            Nodes = new List<NodeBase>();
        }
        else
        {
            Nodes.Clear();
        }

        // The ClassType numbers are the stored identity of each node kind; renumbering them
        // changes what existing assets load as.
        for (int sc = 0; sc < SerializedNodes.Count; ++sc)
        {
            switch (SerializedNodes[sc].ClassType)
            {                
                case 1:
                    // The node built from type 1 becomes the root used to evaluate the tree; with
                    // several such entries the last one wins.
                    RootNode rn = new RootNode(this, SerializedNodes[sc].WindowPos, FlowKnobTex, Nodes.Count);
                    Nodes.Add(rn);
                    Root = rn;
                    break;
                case 2:
                    VariableAccesNode vn = new VariableAccesNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(vn);
                    break;
                case 3:
                    ComparisonNode cn = new ComparisonNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(cn);
                    break;
                case 4:
                    VariableAssignNode vt = new VariableAssignNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, Nodes.Count);
                    Nodes.Add(vt);
                    break;
                case 5:
                    DistanceNode ds = new DistanceNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(ds);
                    break;
                case 6:
                    MoveNode mt = new MoveNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(mt);
                    break;
                case 7:
                    ShootNode sn = new ShootNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(sn);
                    break;
                case 8:
                    SeekCoverNode sck = new SeekCoverNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(sck);
                    break;
                case 9:
                    SensePlayerNode sPlayer = new SensePlayerNode(this, SerializedNodes[sc].WindowPos, FlowKnobTex, VarKnobTex, Nodes.Count);
                    Nodes.Add(sPlayer);
                    break;
                case 10:
                    ConstantNode cos = new ConstantNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(cos);
                    break;
                case 11:
                    GetInRangeNode ngi = new GetInRangeNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(ngi);
                    break;
                case 12:
                    EvaluatePathNode ept = new EvaluatePathNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, Nodes.Count);
                    Nodes.Add(ept);
                    break;
                case 13:
                    SpecialActionNode san = new SpecialActionNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(san);
                    break;
                case 14:
                    PassActionNode pan = new PassActionNode(this, SerializedNodes[sc].WindowPos, FlowKnobTex, Nodes.Count);
                    Nodes.Add(pan);
                    break;
                case 15:
                    ConversionNode cvn = new ConversionNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, Nodes.Count);
                    Nodes.Add(cvn);
                    break;
                case 16:
                    GetNextToWaypointNode ngn = new GetNextToWaypointNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(ngn);
                    break;
                case 17:
                    MeleeAttackNode mln = new MeleeAttackNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(mln);
                    break;
                case 18:
                    FlowUnifiyNode fun = new FlowUnifiyNode(this, SerializedNodes[sc].WindowPos, FlowKnobTex, Nodes.Count);
                    Nodes.Add(fun);
                    break;
                case 19:
                    ArithmeticOperationsNode aon = new ArithmeticOperationsNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, Nodes.Count);
                    Nodes.Add(aon);
                    break;
                case 20:
                    MiteJumpSolverNode mjs = new MiteJumpSolverNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(mjs);
                    break;
                case 21:
                    StandingNextToPlayerNode snpp = new StandingNextToPlayerNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(snpp);
                    break;
                case 22:
                    SearchForMeleeTargetNode sftmt = new SearchForMeleeTargetNode(this, SerializedNodes[sc].WindowPos, FlowKnobTex, VarKnobTex, Nodes.Count);
                    Nodes.Add(sftmt);
                    break;
                case 23:
                    GetDemolisherActionsNode gda = new GetDemolisherActionsNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(gda);
                    break;
                case 24:
                    ExtractActorInfoNode eai = new ExtractActorInfoNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(eai);
                    break;
                case 25:
                    CurrentActorVariableNode cva = new CurrentActorVariableNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, Nodes.Count);
                    Nodes.Add(cva);
                    break;
                case 26:
                    ThrowDynamiteActionNode tda = new ThrowDynamiteActionNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(tda);
                    break;
				case 27:
					FlyerSearchNode fsn = new FlyerSearchNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
					Nodes.Add(fsn);
					break;
                case 28:
                    RandomMovementNode rmn = new RandomMovementNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(rmn);
                    break;
                case 29:
                    BossSpecialActionNode bsa = new BossSpecialActionNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(bsa);
                    break;
                case 30:
                    SingleDynamiteTargetingNode sdt = new SingleDynamiteTargetingNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(sdt);
                    break;
                case 31:
                    CanUseBossTableActionNode cbt = new CanUseBossTableActionNode(this, SerializedNodes[sc].WindowPos, FlowKnobTex, Nodes.Count);
                    Nodes.Add(cbt);
                    break;
                case 32:
                    VanessaFanTargetingNode vft = new VanessaFanTargetingNode(this, SerializedNodes[sc].WindowPos, VarKnobTex, FlowKnobTex, Nodes.Count);
                    Nodes.Add(vft);
                    break;
            }
        }
    }
    #endregion

}
