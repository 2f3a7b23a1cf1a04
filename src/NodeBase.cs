/*
 * Base class for behaviour-tree editor nodes. It holds a node's window, click selection and
 * serialization index, and defines the knob and link types that subclasses wire together. It also
 * supplies do-nothing defaults for knob hits, linking, removal and serialization, which subclasses
 * override. GetInstructions carries shared bookkeeping that overrides reach through their base
 * call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class NodeBase
{
    protected static Color DefaultActiveColor = new Color(1f, 0.6274f, 0.1098f);
    [Serializable]
    public class InputFlowKnob
    {
        public Rect InteractArea;
        public ConnectionInfo Ancestor;
    }
    [Serializable]
    public class OutputFlowKnob
    {
        public Rect InteractArea;
        /// <summary>
        /// Created in the constructor so links can be appended to a new knob at once.
        /// </summary>
        public List<ConnectionInfo> Successors;
        public OutputFlowKnob()
        {
            Successors = new List<ConnectionInfo>();
        }
    }
    [Serializable]
    public class VariableKnob
    {
        public VarTypes Type;
        public int VarPossibility;
        public Rect InteractArea;
    }
    [Serializable]
    public class InputVariableKnob : VariableKnob
    {
        public ConnectionInfo Ancestor;
    }
    [Serializable]
    public class OutputVariableKnob : VariableKnob
    {
        public List<ConnectionInfo> Successors;
        public OutputVariableKnob()
        {
            Successors = new List<ConnectionInfo>();
        }
    }
    /// <summary>
    /// Every value except Void, which is zero, is a distinct power of two.
    /// </summary>
    public enum VarTypes
    {
        Int = 1,
        Bool = 2,
        Float = 4,
        Vector = 8,
        GameObject = 16,
        String = 32,
        Void = 0
    }
    public enum ClickedKnobType
    {
        None,
        InputVariable,
        OutputVariable,
        InputFlow,
        OutputFlow
    }
    public string NodeName;
    public Rect WindowSize;
    public ClickedKnobType ClickType;
    /// <summary>
    /// -1 marks no selected knob; CancelSelection resets to it together with ClickType None.
    /// </summary>
    public int ClickIndex = -1;
    /// <summary>
    /// Other nodes store this id when they serialize their links to this node.
    /// </summary>
    public int SerializationIndex;
    public static GUIStyle CenteredLabelStyle;
    public BehaviourTreeScriptableObject ParentTree;
    /// <summary>
    /// Names one end of a link: the kind of knob, its index on that node, and the node itself. A
    /// null Node means there is no link.
    /// </summary>
    public struct ConnectionInfo
    {
        public ClickedKnobType ConnectionType;
        public int Index;
        public NodeBase Node;
        public ConnectionInfo(ClickedKnobType type, int ind = 0, NodeBase node = null)
        {
            ConnectionType = type;
            Index = ind;
            Node = node;
        }
        /// <summary>
        /// The default value: type None, index 0 and node null. It is passed where no auxiliary
        /// link is needed.
        /// </summary>
        public static ConnectionInfo zero
        {
            get
            {
                return new ConnectionInfo();
            }
        }
    }
    public NodeBase(BehaviourTreeScriptableObject parent, int id)
    {
        SerializationIndex = id;
        ParentTree = parent;
    }
    public virtual Color NormalColor
    {
        get
        {
            return Color.white;
        }
    }
    public virtual Color ActiveColor
    {
        get
        {
            return DefaultActiveColor;
        }
    }
    public virtual bool CheckOutputKnobClick(Vector2 mousePos)
    {
        return false;
    }
    public virtual bool CheckInputKnobClick(Vector2 mousePos)
    {
        return false;
    }
    public virtual void AssignNode(NodeBase node)
    {
    }
    public virtual void CancelSelection()
    {
        ClickType = ClickedKnobType.None;
        ClickIndex = -1;
    }
    public virtual ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
    {
        return new ConnectionInfo();
    }
    public virtual Rect GetHandleRect(ClickedKnobType type, int ind)
    {
        return Rect.zero;
    }
    public virtual VarTypes InputType(ConnectionInfo info)
    {
        return VarTypes.Void;
    }
    public virtual void DisconnectAll()
    {
    }
    public virtual BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        return new BehaviourTreeScriptableObject.Node_Serialized
        {
            WindowPos = WindowSize.position
        };
    }
    public virtual void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
    {
    }
    /// <summary>
    /// Adds this node to the tree's last-used list, records variable state for the actor, and
    /// pauses the editor if the node is on the pause list. Returns an empty list that overrides
    /// extend.
    /// </summary>
    public virtual List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        ParentTree.RecordVariableState(SerializationIndex, actor);
        if (ParentTree.PauseList.Contains(SerializationIndex))
        {
            Debug.Break();
        }
        return new List<EnemyActor.AIInstruction>();
    }
    public virtual void FixVariableTypes()
    {

    }
    /// <summary>
    /// Shifts a window-relative rect by the window's position, giving editor coordinates.
    /// </summary>
    public Rect TransformToGlobal(Rect local)
    {
        return new Rect(local.position + WindowSize.position, local.size);
    }
}
