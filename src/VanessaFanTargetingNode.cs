/*
 * Defines a behaviour-tree node that takes one target, given as a point, a waypoint name or an
 * object, and picks the boss flight-origin waypoint lying most nearly straight above it. It then
 * passes that name to linked variable inputs and to anyone reading its string output.
 * GetInstructions runs Evaluate, which stores the choice in TargetWaypoint, then ForceValues,
 * which pushes the choice into each linked input, and only then collects instructions from flow
 * successors. GetString returns the stored name, so what it returns depends on the latest
 * Evaluate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VanessaFanTargetingNode : NodeBaseIO
{
	/// <summary>
	/// Fills the knob arrays used by the base class. The target input accepts Vector, String or
	/// GameObject through a flag mask, and the output is fixed to String.
	/// </summary>
	public VanessaFanTargetingNode( BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id ) : base (tree, id)
	{
		this.NodeName = "Vanessa Fan Targeting Node";
		this.WindowSize = new Rect( pos, new Vector2( 300f, 90f ) );
		this.VarKnobTexture = varTex;
		this.FlowKnobTexture = flowTex;

		this.FlowInput = new InputFlowKnob();

		this.FlowOutputSingle = new OutputFlowKnob();
        this.FlowOutput = new OutputFlowKnob[1];
        this.FlowOutput[0] = this.FlowOutputSingle;

		this.VarTargetInput = new InputVariableKnob();
		this.VarTargetInput.VarPossibility = (int)(VarTypes.Vector | VarTypes.String | VarTypes.GameObject);
        this.InputVariables = new InputVariableKnob[1];
        this.InputVariables[0] = this.VarTargetInput;

        this.VarWaypointOutput = new OutputVariableKnob();
		this.VarWaypointOutput.Type = VarTypes.String;
        this.OutputVariables = new OutputVariableKnob[1];
        this.OutputVariables[0] = this.VarWaypointOutput;

		this.ClickIndex = -1;
	}

	public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
	{
		BehaviourTreeScriptableObject.Node_Serialized serialized = base.SerializeNode();
		serialized.ClassType = 32;
		return serialized;
	}

    public override List<EnemyActor.AIInstruction> GetInstructions( EnemyActor actor )
    {
        List<EnemyActor.AIInstruction> instructions = base.GetInstructions(actor);
		// Evaluate must run before ForceValues, and both must run before the successors, so that
		// successors see the new name.
		Evaluate(actor);
		ForceValues(actor);

        for( int i = 0; i < this.FlowOutputSingle.Successors.Count; i++ )
        {
            List<EnemyActor.AIInstruction> newInstructions = this.FlowOutputSingle.Successors[i].Node.GetInstructions( actor );
            instructions.AddRange( newInstructions );
        }
        return instructions;
    }

    public OutputFlowKnob FlowOutputSingle;

    public InputVariableKnob VarTargetInput;
    public OutputVariableKnob VarWaypointOutput;

    /// <summary>
    /// Reset to empty at the start of each Evaluate, and it stays empty until a waypoint qualifies.
    /// </summary>
    public string TargetWaypoint;
	/// <summary>
	/// Keeps the waypoint whose direction to the target makes the smallest angle with straight
	/// down, counting only angles under 90 degrees; on a tie, the earlier mapping stays. For
	/// example, a waypoint directly above the target gives 0 degrees and wins, while one level with
	/// it gives 90 and is never chosen. With no target link, no boss table or no qualifying
	/// waypoint, the name stays empty.
	/// </summary>
	public void Evaluate(EnemyActor actor)
	{
		TargetWaypoint = string.Empty;
		
        if (VarTargetInput.Ancestor.Node == null) { return; }

        Vector2 target = GetTarget(actor);
        // GetTarget runs before this check, so the linked getter is still called when the table is
        // missing.
        if (actor.BattleArena.BossActionsTable == null) { return; }

        List<BattleArenaBossTable.WaypointMapping> mappings = actor.BattleArena.BossActionsTable.FlightOriginPoints;
        float lowestAngle = 90f;
        for (int i = 0; i < mappings.Count; i++)
        {
            NavigationMesh2D.Waypoint wp = actor.BattleArena.NavMesh.GetWaypointByName(mappings[i].WaypointName, NavigationMesh2D.WaypointType.Aerial);
            Vector2 dir = target - wp.Position;
            float currentAngle = Vector2.Angle(Vector2.down, dir);
            if (currentAngle < lowestAngle)
            {
                TargetWaypoint = mappings[i].WaypointName;
                lowestAngle = currentAngle;
            }
        }
	}

	/// <summary>
	/// Each successor is cast to IVariableInput and receives the name at the input index stored on
	/// its link.
	/// </summary>
	public void ForceValues(EnemyActor act)
	{
		for (int i = 0; i < VarWaypointOutput.Successors.Count; i++)
		{
			(VarWaypointOutput.Successors[i].Node as IVariableInput).SetInput(VarWaypointOutput.Successors[i].Index, TargetWaypoint, act);
		}
	}

	/// <summary>
	/// Output 0 is the waypoint name set by the last Evaluate, which GetInstructions runs before
	/// its successors read it.
	/// </summary>
	public override string GetString(int index, EnemyActor actor)
	{
		// Records this node as used in the parent tree each time it is read.
		ParentTree.LastUsedNodes.Add(SerializationIndex);
		if (index == 0)
			return TargetWaypoint;
		return string.Empty;
	}

    /// <summary>
    /// Turns the linked target into a position. An object gives its transform position, a name
    /// gives the waypoint looked up by that name, and any other stored type uses the vector getter.
    /// </summary>
    public Vector2 GetTarget(EnemyActor act)
    {
        if (VarTargetInput.Type == VarTypes.GameObject)
        {
            return (Vector2)(VarTargetInput.Ancestor.Node as IVariableOutput).GetObject(VarTargetInput.Ancestor.Index, act).transform.position;
        }
        else if (VarTargetInput.Type == VarTypes.String)
        {
            string t = (VarTargetInput.Ancestor.Node as IVariableOutput).GetString(VarTargetInput.Ancestor.Index, act);
            return act.BattleArena.NavMesh.GetWaypointByName(t).Position;
        }
        else
        {
            return (VarTargetInput.Ancestor.Node as IVariableOutput).GetVector(VarTargetInput.Ancestor.Index, act);
        }
    }
}
