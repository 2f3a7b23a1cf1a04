/*
 * Defines a branching flow node that, during a graph walk, asks the battle arena whether a
 * waypoint mapping exists for the actor's current waypoint and flying mode. It then collects
 * instructions only from the Then successors when one exists, and only from the Else successors
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class CanUseBossTableActionNode : NodeBaseIO {
    public OutputFlowKnob ThenFlowOutput, ElseFlowOutput;

    public CanUseBossTableActionNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D flowTex, int id) : base(tree, id) {
        NodeName = "Table Action Query Node";
        WindowSize = new Rect(pos, new Vector2(200, 60));

        FlowKnobTexture = flowTex;

        FlowInput = new InputFlowKnob();
        ThenFlowOutput = new OutputFlowKnob();
        ElseFlowOutput = new OutputFlowKnob();
        // Index 0 of FlowOutput is the Then branch and index 1 the Else branch.
        FlowOutput = new OutputFlowKnob[2] { ThenFlowOutput, ElseFlowOutput };

        ClickIndex = -1;
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode() {
        BehaviourTreeScriptableObject.Node_Serialized baseData = base.SerializeNode();
        baseData.ClassType = 31;
        return baseData;
    }

    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor) {
        List<EnemyActor.AIInstruction> result = base.GetInstructions(actor);

        // Successors are visited in list order and their instructions appended after the base
        // ones; null or empty results add nothing.
        if (actor.BattleArena.GetWaypointMapping(actor.CurrentWaypoint.Name, actor.MovementController.PureFlying) != null) {
            for (int i = 0; i < ThenFlowOutput.Successors.Count; ++i) {
                List<EnemyActor.AIInstruction> instr = ThenFlowOutput.Successors[i].Node.GetInstructions(actor);
                if (instr != null && instr.Count > 0)
                    result.AddRange(instr);
            }
        } else {
            for (int i = 0; i < ElseFlowOutput.Successors.Count; ++i) {
                List<EnemyActor.AIInstruction> instr = ElseFlowOutput.Successors[i].Node.GetInstructions(actor);
                if (instr != null && instr.Count > 0)
                    result.AddRange(instr);
            }
        }
        return result;
    }
}
