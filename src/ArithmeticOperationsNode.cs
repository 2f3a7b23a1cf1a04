/*
 * Implements a graph-editor node that combines two numeric inputs with one of four arithmetic
 * operators and offers the result on a single output knob. In the editor, a mouse hit on a knob
 * sets ClickIndex and ClickType, and AssignNode and RemoveConnection then use those to link or
 * unlink this node with a neighbour on both sides. At run time values move two ways. A consumer
 * can pull with GetInt or GetFloat, which re-solves from the inputs' ancestors. An ancestor can
 * push with SetInput, which solves and forwards the result through ForceOutput. Every Solve
 * overload leaves FloatResult and IntResult describing the same result.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArithmeticOperationsNode : NodeBase, IVariableInput, IVariableOutput {
    /// <summary>
    /// Saved as its ordinal in SelectedPopup, so inserting or reordering members changes how saved
    /// trees load.
    /// </summary>
    public enum ArithmeticOperations { Addition, Subtraction, Division, Multiplication }

    /// <summary>
    /// Left operand, index 0 in VariableInputs, ClickIndex and SetInput; the next knob is the right
    /// operand, index 1.
    /// </summary>
    public InputVariableKnob ArgVarInput1;
    public InputVariableKnob ArgVarInput2;
    public OutputVariableKnob VarOutput;

    public ArithmeticOperations Operator;

    /// <summary>
    /// Last computed value in both forms; RequestSolve resets both to -1 first, so -1 remains when
    /// either input lacks an Int or Float type.
    /// </summary>
    public float FloatResult;
    public int IntResult;

    public ArithmeticOperationsNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, int id) : base(tree, id) {
        NodeName = "Arithmetic Operation ( + )";
        WindowSize = new Rect(pos, new Vector2(230, 110));

        VarKnobTexture = varTex;

        ArgVarInput1 = new InputVariableKnob();
        // Void marks an unconnected input; AssignNode later stores the type offered by the
        // ancestor, and RemoveConnection restores Void.
        ArgVarInput1.Type = VarTypes.Void;

        VarOutput = new OutputVariableKnob();

        ArgVarInput2 = new InputVariableKnob();
        ArgVarInput2.Type = VarTypes.Void;

        // -1 and None mean no knob is selected until a knob-click check records a hit.
        ClickIndex = -1;
        ClickType = ClickedKnobType.None;

        Operator = ArithmeticOperations.Addition;
    }

    public Texture2D VarKnobTexture { set; get; }

    /// <summary>
    /// Builds a fresh array on each access; its order fixes index 0 as the left operand and 1 as
    /// the right one.
    /// </summary>
    public InputVariableKnob[] VariableInputs {
        get {
            return new InputVariableKnob[] { ArgVarInput1, ArgVarInput2 };
        }
    }
    public OutputVariableKnob[] VariableOutputs {
        get {
            return new OutputVariableKnob[] { VarOutput };
        }
    }

    /// <summary>
    /// InteractArea is relative to the node window, so the mouse position is shifted by the window
    /// origin before testing: a window at (100, 50) and a click at (120, 80) test (20, 30). Input 1
    /// is tested first, so where both areas overlap the left operand wins. A hit records ClickIndex
    /// and ClickType for the following AssignNode.
    /// </summary>
    public override bool CheckInputKnobClick(Vector2 mousePos) {
        Vector2 actMousePos = mousePos;
        actMousePos.x -= WindowSize.x;
        actMousePos.y -= WindowSize.y;

        if (ArgVarInput1.InteractArea.Contains(actMousePos)) {
            ClickIndex = 0;
            ClickType = ClickedKnobType.InputVariable;
            return true;
        }
        if (ArgVarInput2.InteractArea.Contains(actMousePos)) {
            ClickIndex = 1;
            ClickType = ClickedKnobType.InputVariable;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Same local-coordinate test for the single output knob, which is always index 0.
    /// </summary>
    public override bool CheckOutputKnobClick(Vector2 mousePos) {
        Vector2 actMousePos = mousePos;
        actMousePos.x -= WindowSize.x;
        actMousePos.y -= WindowSize.y;

        if (VarOutput.InteractArea.Contains(actMousePos)) {
            ClickIndex = 0;
            ClickType = ClickedKnobType.OutputVariable;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Links this node with the node being connected, reading both nodes' ClickType and ClickIndex,
    /// so those must still describe the dragged knobs when this runs.
    /// </summary>
    public override void AssignNode(NodeBase node) {
        switch (ClickType) {
            // Only an output variable knob may feed an input, and only when the other node reports
            // Int or Float for it; anything else returns with nothing changed.
            case ClickedKnobType.InputVariable:
                if (node.ClickType != ClickedKnobType.OutputVariable)
                    return;
                ConnectionInfo info = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
                VarTypes inpType = node.InputType(info);
                if (inpType != VarTypes.Int && inpType != VarTypes.Float)
                    return;

                // An input holds one ancestor, so an existing link is removed from both sides
                // before the new one is stored.
                if (VariableInputs[ClickIndex].Ancestor.Node != null)
                    RemoveConnection(new ConnectionInfo(ClickType, ClickIndex), ConnectionInfo.zero);

                VariableInputs[ClickIndex].Ancestor = info;
                VariableInputs[ClickIndex].Type = inpType;
                // Lets the other node add this input to its own successor list, completing the
                // two-way link.
                node.AssignNode(this);
                break;

            // The output side only records the successor and does not call back; no check is made
            // for an identical entry, so repeated assigns add repeated entries.
            case ClickedKnobType.OutputVariable:
                if (node.ClickType != ClickedKnobType.InputVariable)
                    return;
                VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
                break;
        }
    }

    /// <summary>
    /// Unlinks one knob and returns the ConnectionInfo that was removed, or ConnectionInfo.zero
    /// when nothing matched.
    /// </summary>
    public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo) {
        ConnectionInfo result = ConnectionInfo.zero;
        switch (info.ConnectionType) {
            case ClickedKnobType.InputVariable:
                if (VariableInputs[info.Index].Ancestor.Node == null)
                    return result;

                // The ancestor is asked to drop its successor entry, with this input's info passed
                // as auxInfo so it can match the input index, as the output branch below does for
                // this class.
                VariableInputs[info.Index].Ancestor.Node.RemoveConnection(new ConnectionInfo(VariableInputs[info.Index].Ancestor.ConnectionType, VariableInputs[info.Index].Ancestor.Index, this), info);
                result = VariableInputs[info.Index].Ancestor;
                VariableInputs[info.Index].Type = VarTypes.Void;
                VariableInputs[info.Index].Ancestor.Node = null;
                break;
            case ClickedKnobType.OutputVariable:
                // Removes each successor matching both the node in info and the input index in
                // auxInfo; i is stepped back after RemoveAt so the entry shifted into slot i is
                // not skipped.
                for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; ++i) {
                    if (VariableOutputs[info.Index].Successors[i].Node == info.Node) {
                        if (VariableOutputs[info.Index].Successors[i].Index == auxInfo.Index) {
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
    public override Rect GetHandleRect(ClickedKnobType type, int ind) {
        if (type == ClickedKnobType.InputVariable)
            return TransformToGlobal(VariableInputs[ind].InteractArea);
        // There is one output knob, so ind is not needed for it.
        if (type == ClickedKnobType.OutputVariable)
            return TransformToGlobal(VarOutput.InteractArea);
        return base.GetHandleRect(type, ind);
    }
    /// <summary>
    /// Reports the type stored on the input at info.Index; AssignNode calls this on the other node
    /// to learn the type it offers.
    /// </summary>
    public override VarTypes InputType(ConnectionInfo info) {
        return VariableInputs[info.Index].Type;
    }
    public override void DisconnectAll() {
        // Inputs are cleared through RemoveConnection so each ancestor's successor list is updated
        // as well.
        if (ArgVarInput1.Ancestor.Node != null) {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 0), ConnectionInfo.zero);
        }
        if (ArgVarInput2.Ancestor.Node != null) {
            RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, 1), ConnectionInfo.zero);
        }
        // Each successor's RemoveConnection calls back into this node's output side and shortens
        // Successors, so the loop walks a copy taken beforehand.
        ConnectionInfo[] successors = VarOutput.Successors.ToArray();
        for (int i = 0; i < successors.Length; ++i) {
            ConnectionInfo info = successors[i];
            info.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, info.Index), ConnectionInfo.zero);
        }
    }

    /// <summary>
    /// Each knob is written with its area and type plus the SerializationIndex of every connected
    /// node, the form that DeserializeClass resolves through its nodes list.
    /// </summary>
    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode() {
        BehaviourTreeScriptableObject.Node_Serialized baseData = base.SerializeNode();

        baseData.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableInputs.Length];
        for (int i = 0; i < VariableInputs.Length; ++i) {
            baseData.VariableInputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(VariableInputs[i].InteractArea, VariableInputs[i].Type);
            if (VariableInputs[i].Ancestor.Node != null)
                baseData.VariableInputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VariableInputs[i].Ancestor.Node.SerializationIndex, VariableInputs[i].Ancestor.ConnectionType, VariableInputs[i].Ancestor.Index));
        }

        baseData.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
        for (int i = 0; i < VariableOutputs.Length; ++i) {
            OutputVariableKnob info = VariableOutputs[i];

            baseData.VariableOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(info.InteractArea, info.Type);
            for (int o = 0; o < info.Successors.Count; ++o)
                baseData.VariableOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(info.Successors[o].Node.SerializationIndex, info.Successors[o].ConnectionType, info.Successors[o].Index));
        }

        // Restored by a plain cast in DeserializeClass.
        baseData.SelectedPopup = (int)Operator;

        // Fixed class tag; the other node classes here each set their own number.
        baseData.ClassType = 19;
        return baseData;
    }
    /// <summary>
    /// Expects at least two VariableInputs entries in the order SerializeNode writes them; NodeId
    /// values index nodes directly, so that list must be ordered by SerializationIndex.
    /// </summary>
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes) {
        base.DeserializeClass(data, nodes);

        ArgVarInput1.InteractArea = data.VariableInputs[0].InteractArea;
        // Only the first stored connection is used, and the type is restored only when connected,
        // so an unconnected input stays Void from the constructor.
        if (data.VariableInputs[0].NodeIndices.Count > 0) {
            ArgVarInput1.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
            ArgVarInput1.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
            ArgVarInput1.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
            ArgVarInput1.Type = data.VariableInputs[0].VarType;
        }

        ArgVarInput2.InteractArea = data.VariableInputs[1].InteractArea;
        if (data.VariableInputs[1].NodeIndices.Count > 0) {
            ArgVarInput2.Ancestor.Node = nodes[data.VariableInputs[1].NodeIndices[0].NodeId];
            ArgVarInput2.Ancestor.ConnectionType = data.VariableInputs[1].NodeIndices[0].ConnectionType;
            ArgVarInput2.Ancestor.Index = data.VariableInputs[1].NodeIndices[0].Index;
            ArgVarInput2.Type = data.VariableInputs[1].VarType;
        }

        // Indexes VariableOutputs by the saved position, so the saved output count must not exceed
        // the single output knob.
        for (int i = 0; i < data.VariableOutputs.Length; ++i) {
            OutputVariableKnob info = VariableOutputs[i];

            info.InteractArea = data.VariableOutputs[i].InteractArea;
            for (int o = 0; o < data.VariableOutputs[i].NodeIndices.Count; ++o)
                info.Successors.Add(new ConnectionInfo(data.VariableOutputs[i].NodeIndices[o].ConnectionType, data.VariableOutputs[i].NodeIndices[o].Index, nodes[data.VariableOutputs[i].NodeIndices[o].NodeId]));
        }

        Operator = (ArithmeticOperations)data.SelectedPopup;
    }
    /// <summary>
    /// Adds nothing to the base instructions; this node only supplies values.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor) {
        List<EnemyActor.AIInstruction> result = base.GetInstructions(actor);
        return result;
    }

    /// <summary>
    /// Pushes the current result to every successor in the form its input declares: IntResult to
    /// Int inputs, FloatResult to Float inputs; successors with other types are skipped.
    /// </summary>
    public void ForceOutput(EnemyActor act) {
        for (int i = 0; i < VarOutput.Successors.Count; ++i) {
            var inpt = VarOutput.Successors[i].Node.InputType(VarOutput.Successors[i]);
            if (inpt == VarTypes.Int)
                (VarOutput.Successors[i].Node as IVariableInput).SetInput(VarOutput.Successors[i].Index, IntResult, act);
            else if (inpt == VarTypes.Float)
                (VarOutput.Successors[i].Node as IVariableInput).SetInput(VarOutput.Successors[i].Index, FloatResult, act);
        }
    }
    /// <summary>
    /// Pull path: fetches both operands from the ancestors in their recorded types and calls the
    /// matching Solve overload, so an upstream arithmetic node re-solves in turn through its own
    /// GetInt or GetFloat.
    /// </summary>
    public void RequestSolve(EnemyActor act) {
        IntResult = -1; FloatResult = -1.0f;

        if (ArgVarInput1.Type == VarTypes.Int) {
            int fst = (ArgVarInput1.Ancestor.Node as IVariableOutput).GetInt(ArgVarInput1.Ancestor.Index, act);

            if (ArgVarInput2.Type == VarTypes.Int) {
                int snd = (ArgVarInput2.Ancestor.Node as IVariableOutput).GetInt(ArgVarInput2.Ancestor.Index, act);
                Solve(fst, snd);
            } else if (ArgVarInput2.Type == VarTypes.Float) {
                float snd = (ArgVarInput2.Ancestor.Node as IVariableOutput).GetFloat(ArgVarInput2.Ancestor.Index, act);
                Solve(fst, snd);
            }
        } else if (ArgVarInput1.Type == VarTypes.Float) {
            float fst = (ArgVarInput1.Ancestor.Node as IVariableOutput).GetFloat(ArgVarInput1.Ancestor.Index, act);

            if (ArgVarInput2.Type == VarTypes.Int) {
                int snd = (ArgVarInput2.Ancestor.Node as IVariableOutput).GetInt(ArgVarInput2.Ancestor.Index, act);
                Solve(fst, snd);
            } else if (ArgVarInput2.Type == VarTypes.Float) {
                float snd = (ArgVarInput2.Ancestor.Node as IVariableOutput).GetFloat(ArgVarInput2.Ancestor.Index, act);
                Solve(fst, snd);
            }
        }
    }
    /// <summary>
    /// Float operands are computed in float and IntResult is the rounded value: 7.0 / 2.0 gives
    /// FloatResult 3.5 and IntResult 4.
    /// </summary>
    public void Solve(float fst, float snd) {
        FloatResult = -1.0f;
        switch (Operator) {
            case ArithmeticOperations.Addition:
                FloatResult = Addition(fst, snd);
                break;
            case ArithmeticOperations.Division:
                FloatResult = Division(fst, snd);
                break;
            case ArithmeticOperations.Multiplication:
                FloatResult = Multiplication(fst, snd);
                break;
            case ArithmeticOperations.Subtraction:
                FloatResult = Subtraction(fst, snd);
                break;
        }
        IntResult = Mathf.RoundToInt(FloatResult);
    }
    public void Solve(float fst, int snd) {
        FloatResult = -1.0f;
        switch (Operator) {
            case ArithmeticOperations.Addition:
                FloatResult = Addition(fst, snd);
                break;
            case ArithmeticOperations.Division:
                FloatResult = Division(fst, snd);
                break;
            case ArithmeticOperations.Multiplication:
                FloatResult = Multiplication(fst, snd);
                break;
            case ArithmeticOperations.Subtraction:
                FloatResult = Subtraction(fst, snd);
                break;
        }
        IntResult = Mathf.RoundToInt(FloatResult);
    }
    /// <summary>
    /// Addition and Multiplication pass the operands swapped to reuse the (float, int) overloads,
    /// which yields the same value; Subtraction and Division keep the order, so 1 - 0.25 gives
    /// 0.75.
    /// </summary>
    public void Solve(int fst, float snd) {
        FloatResult = -1.0f;
        switch (Operator) {
            case ArithmeticOperations.Addition:
                FloatResult = Addition(snd, fst);
                break;
            case ArithmeticOperations.Division:
                FloatResult = Division(fst, snd);
                break;
            case ArithmeticOperations.Multiplication:
                FloatResult = Multiplication(snd, fst);
                break;
            case ArithmeticOperations.Subtraction:
                FloatResult = Subtraction(fst, snd);
                break;
        }
        IntResult = Mathf.RoundToInt(FloatResult);
    }
    /// <summary>
    /// Int operands use integer arithmetic and FloatResult is copied from it afterwards, so 7 / 2
    /// gives 3 in both fields; a zero divisor makes integer division throw DivideByZeroException.
    /// </summary>
    public void Solve(int fst, int snd) {
        FloatResult = -1.0f;
        switch (Operator) {
            case ArithmeticOperations.Addition:
                IntResult = Addition(fst, snd);
                break;
            case ArithmeticOperations.Division:
                IntResult = Division(fst, snd);
                break;
            case ArithmeticOperations.Multiplication:
                IntResult = Multiplication(fst, snd);
                break;
            case ArithmeticOperations.Subtraction:
                IntResult = Subtraction(fst, snd);
                break;
        }
        FloatResult = IntResult;
    }

    public float Addition(float fst, float snd) { return fst + snd; }
    public float Addition(float fst, int snd) { return fst + snd; }
    public int Addition(int fst, int snd) { return fst + snd; }

    public float Subtraction(float fst, float snd) { return fst - snd; }
    public float Subtraction(float fst, int snd) { return fst - snd; }
    public float Subtraction(int fst, float snd) { return fst - snd; }
    public int Subtraction(int fst, int snd) { return fst - snd; }

    public float Multiplication(float fst, float snd) { return fst * snd; }
    public float Multiplication(float fst, int snd) { return fst * snd; }
    public int Multiplication(int fst, int snd) { return fst * snd; }

    /// <summary>
    /// Float and mixed division follow IEEE rules, so a zero divisor yields infinity or NaN rather
    /// than an exception.
    /// </summary>
    public float Division(float fst, float snd) { return fst / snd; }
    public float Division(float fst, int snd) { return fst / snd; }
    public float Division(int fst, float snd) { return fst / snd; }
    public int Division(int fst, int snd) { return fst / snd; }

    /// <summary>
    /// Only numeric values are offered; the other getters return fixed defaults, and index is
    /// ignored because there is one output.
    /// </summary>
    public bool GetBool(int index, EnemyActor actor) { return false; }
    /// <summary>
    /// Each read re-solves from the current inputs, so two reads in a row pull upstream values
    /// twice.
    /// </summary>
    public float GetFloat(int index, EnemyActor actor) {
        RequestSolve(actor);
        return FloatResult;
    }
    public int GetInt(int index, EnemyActor actor) {
        RequestSolve(actor);
        return IntResult;
    }
    public GameObject GetObject(int index, EnemyActor actor) { return null; }
    public string GetString(int index, EnemyActor actor) { return null; }
    public Vector2 GetVector(int index, EnemyActor actor) { return Vector2.zero; }

    public void SetInput(int ind, string inp, EnemyActor act) { }
    public void SetInput(int ind, GameObject inp, EnemyActor act) { }
    public void SetInput(int ind, Vector2 inp, EnemyActor act) { }
    /// <summary>
    /// Push path: the pushed value replaces the operand at ind and the other operand is pulled from
    /// its ancestor, so both inputs must be linked. The C# type of inp, not the stored knob type,
    /// selects the Solve overload. The result is forwarded only when the other operand has an Int
    /// or Float type, and an ind other than 0 or 1 does nothing.
    /// </summary>
    public void SetInput(int ind, float inp, EnemyActor act) {
        if (ArgVarInput1.Ancestor.Node == null || ArgVarInput2.Ancestor.Node == null)
            return;

        if (ind == 0) {
            if (ArgVarInput2.Type == VarTypes.Int) {
                int snd = (ArgVarInput2.Ancestor.Node as IVariableOutput).GetInt(ArgVarInput2.Ancestor.Index, act);
                Solve(inp, snd);
            } else if (ArgVarInput2.Type == VarTypes.Float) {
                float snd = (ArgVarInput2.Ancestor.Node as IVariableOutput).GetFloat(ArgVarInput2.Ancestor.Index, act);
                Solve(inp, snd);
            } else
                return;
            ForceOutput(act);
        } else if (ind == 1) {
            if (ArgVarInput1.Type == VarTypes.Int) {
                int fst = (ArgVarInput1.Ancestor.Node as IVariableOutput).GetInt(ArgVarInput1.Ancestor.Index, act);
                Solve(fst, inp);
            } else if (ArgVarInput1.Type == VarTypes.Float) {
                float fst = (ArgVarInput1.Ancestor.Node as IVariableOutput).GetFloat(ArgVarInput1.Ancestor.Index, act);
                Solve(fst, inp);
            } else
                return;
            ForceOutput(act);
        }
    }
    /// <summary>
    /// Same as the float overload with an int operand: ind 0 with value 9 and an Int right operand
    /// of 4 under Subtraction gives 5, which is then pushed on.
    /// </summary>
    public void SetInput(int ind, int inp, EnemyActor act) {
        if (ArgVarInput1.Ancestor.Node == null || ArgVarInput2.Ancestor.Node == null)
            return;

        if (ind == 0) {
            if (ArgVarInput2.Type == VarTypes.Int) {
                int snd = (ArgVarInput2.Ancestor.Node as IVariableOutput).GetInt(ArgVarInput2.Ancestor.Index, act);
                Solve(inp, snd);
            } else if (ArgVarInput2.Type == VarTypes.Float) {
                float snd = (ArgVarInput2.Ancestor.Node as IVariableOutput).GetFloat(ArgVarInput2.Ancestor.Index, act);
                Solve(inp, snd);
            } else
                return;
            ForceOutput(act);
        } else if (ind == 1) {
            if (ArgVarInput1.Type == VarTypes.Int) {
                int fst = (ArgVarInput1.Ancestor.Node as IVariableOutput).GetInt(ArgVarInput1.Ancestor.Index, act);
                Solve(fst, inp);
            } else if (ArgVarInput1.Type == VarTypes.Float) {
                float fst = (ArgVarInput1.Ancestor.Node as IVariableOutput).GetFloat(ArgVarInput1.Ancestor.Index, act);
                Solve(fst, inp);
            } else
                return;
            ForceOutput(act);
        }
    }
    public void SetInput(int ind, bool inp, EnemyActor act) { }
}
