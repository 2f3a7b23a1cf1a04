/*
 * Defines a flow node that turns a graph walk into one boss special-action instruction for the
 * enemy. GetInstructions first pulls its three variable inputs into fields through
 * SetInputVariables. It then chooses the instruction fields from the actor's concrete type and the
 * popup selection, and finally appends whatever its flow successors return. When an input is
 * unconnected, the value one call sets carries into the next.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossSpecialActionNode : NodeBaseIO {
    /// <summary>
    /// Inputs 0, 1 and 2 of InputVariables: a target, then two numbers read by SetInputVariables.
    /// </summary>
    public InputVariableKnob VarTargetInput;
    public InputVariableKnob VarSecondaryInput1;
    public InputVariableKnob VarSecondaryInput2;

    /// <summary>
    /// Index into PopupTypes, saved as SelectedPopup and added to BossSpecial1 to form the action
    /// type.
    /// </summary>
    public int SelectedType;
    public string[] PopupTypes;

    public Vector2 Target;
    public float FstInput, SndInput;

    public BossSpecialActionNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id):base(tree, id) {
        NodeName = "Boss Special Node";
        WindowSize = new Rect(pos, new Vector2(230, 120));

        VarKnobTexture = varTex;
        FlowKnobTexture = flowTex;

        FlowInput = new InputFlowKnob();
        FlowOutput = new OutputFlowKnob[1] { new OutputFlowKnob() };

        VarTargetInput = new InputVariableKnob();
        VarSecondaryInput1 = new InputVariableKnob();
        VarSecondaryInput2 = new InputVariableKnob();
        InputVariables = new InputVariableKnob[3] { VarTargetInput, VarSecondaryInput1, VarSecondaryInput2 };
        VarTargetInput.VarPossibility = 56;
        VarSecondaryInput1.VarPossibility = 4;
        VarSecondaryInput2.VarPossibility = 4;

        ClickIndex = -1;

        PopupTypes = new string[] { "Boss Special 1", "Boss Special 2", "Boss Special 3" };
        SelectedType = 0;
    }

    /// <summary>
    /// Shares its colours with MoveNode's action colours.
    /// </summary>
    public override Color NormalColor {
        get {
            return MoveNode.ActNormalColor;
        }
    }
    public override Color ActiveColor {
        get {
            return MoveNode.ActActiveColor;
        }
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode() {
        BehaviourTreeScriptableObject.Node_Serialized baseData = base.SerializeNode();
        baseData.SelectedPopup = SelectedType;
        baseData.ClassType = 29;
        return baseData;
    }
    public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes) {
        base.DeserializeClass(data, nodes);
        SelectedType = data.SelectedPopup;
    }
    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor) {
        List<EnemyActor.AIInstruction> result = base.GetInstructions(actor);

        // The popup index is added to BossSpecial1, and the cases below list which resulting types
        // each actor class handles; any other combination adds no instruction here, though
        // successors still run.
        EnemyActor.ActionTypes type = EnemyActor.ActionTypes.BossSpecial1 + SelectedType;
        // Called before the actor checks, so inputs are pulled even when no instruction gets
        // added.
        SetInputVariables(actor);

        // Actor classes are tested in this order and only the first match is used.
        if(actor is SullivanActor) {
            switch(type) {
                case EnemyActor.ActionTypes.BossSpecial1:
                    // Only this case forwards the two numeric inputs, as Angle and Force.
                    result.Add(new EnemyActor.AIInstruction() { Target = Target, Type = type, Angle = FstInput, Force = SndInput });
                    break;
                case EnemyActor.ActionTypes.BossSpecial2:
                    result.Add(new EnemyActor.AIInstruction() { Target = Target, Type = type });
                    break;
            }
        } else if (actor is RamirezActor) {
            switch (type) {
                case EnemyActor.ActionTypes.BossSpecial1:
                    result.Add(new EnemyActor.AIInstruction() { Target = Target, Type = type });
                    break;
            }
        } else if (actor is VanessaActor) {
            switch (type) {
                case EnemyActor.ActionTypes.BossSpecial1:
                    result.Add(new EnemyActor.AIInstruction() { Target = Target, Type = type});
                    break;
                case EnemyActor.ActionTypes.BossSpecial2:
                    result.Add(new EnemyActor.AIInstruction() { Type = type });
                    break;
            }
        } else if (actor is MarshallActor) {
            switch (type) {
                case EnemyActor.ActionTypes.BossSpecial1:
                    result.Add(new EnemyActor.AIInstruction() { Target = Target, Type = type });
                    break;
                case EnemyActor.ActionTypes.BossSpecial2:
                    result.Add(new EnemyActor.AIInstruction() { Target = Target, Type = type });
                    break;

            }
        }

        for (int i = 0; i < FlowOutput[0].Successors.Count; ++i) {
            List<EnemyActor.AIInstruction> instr = FlowOutput[0].Successors[i].Node.GetInstructions(actor);
            if (instr != null && instr.Count > 0)
                result.AddRange(instr);
        }
        return result;
    }

    /// <summary>
    /// Reads each connected input into the fields; unconnected inputs leave the previous values in
    /// place.
    /// </summary>
    public void SetInputVariables(EnemyActor actor) {
        if(VariableInputs[0].Ancestor.Node != null) {
            if(VariableInputs[0].Type == VarTypes.Vector) {
                Target = (VariableInputs[0].Ancestor.Node as IVariableOutput).GetVector(VariableInputs[0].Ancestor.Index, actor);
            } else if(VariableInputs[0].Type == VarTypes.GameObject) {
                GameObject obj = (VariableInputs[0].Ancestor.Node as IVariableOutput).GetObject(VariableInputs[0].Ancestor.Index, actor);
                if(obj != null) {
                    Actor source = obj.GetComponent<Actor>();
                    Target = (Vector2)obj.transform.position;
                    if (source != null)
                        Target = (Vector2)obj.transform.position + source.TargetOffset;
                }
            } else if (VariableInputs[0].Type == VarTypes.String) {
                string name = (VariableInputs[0].Ancestor.Node as IVariableOutput).GetString(VariableInputs[0].Ancestor.Index, actor);
                NavigationMesh2D.Waypoint wp = actor.BattleArena.NavMesh.GetWaypointByName(name);
                Target = wp.Position;
            }
        }
        if(VariableInputs[1].Ancestor.Node != null) {
            // Inputs 1 and 2 are read with GetFloat whatever type their knobs carry.
            FstInput = (VariableInputs[1].Ancestor.Node as IVariableOutput).GetFloat(VariableInputs[1].Ancestor.Index, actor);
        }
        if(VariableInputs[2].Ancestor.Node != null) {
            SndInput = (VariableInputs[2].Ancestor.Node as IVariableOutput).GetFloat(VariableInputs[2].Ancestor.Index, actor);
        }
    }
}
