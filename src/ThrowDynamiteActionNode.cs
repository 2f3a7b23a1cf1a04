/*
 * Defines a behaviour-tree editor node with one flow input, one flow output and two variable
 * inputs, an angle and a target, which produces a throw instruction for an enemy actor. The editor
 * calls CheckInputKnobClick or CheckOutputKnobClick to store the clicked knob in ClickType and
 * ClickIndex. AssignNode then reads that state on both nodes to link them, and the input side
 * calls AssignNode on the other node so that node records its half of the link. RemoveConnection
 * and DisconnectAll unlink knobs and ask the linked node to drop its side too. SerializeNode and
 * DeserializeClass save and restore knob areas and links by node index, and GetInstructions reads
 * the linked variables at run time and follows the flow output.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ThrowDynamiteActionNode : NodeBase, IFlowInput, IFlowOutput, IVariableInput
{
	/// <summary>
	/// Fills variableInputs in a fixed order, with the angle at index 0 and the target at index 1.
	/// AssignNode, RemoveConnection, serialization and GetHandleRect all reach the target by index
	/// 1, so this order must not change.
	/// </summary>
	public ThrowDynamiteActionNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base (tree, id)
	{
		this.NodeName = "Throw Dynamite Node";
		this.WindowSize = new Rect(pos, new Vector2(200f, 80f));
		this.FlowKnobTexture = flowTex;
		this.VarKnobTexture = varTex;
		this.FlowInput = new InputFlowKnob();
		this.FlowOutput = new OutputFlowKnob();
		
		this.VarAngleInput = new InputVariableKnob();
		this.VarTargetInput = new InputVariableKnob();
        this.variableInputs = new InputVariableKnob[2];
		this.variableInputs[0] = this.VarAngleInput;
		this.variableInputs[1] = this.VarTargetInput;
		
		// ClickIndex -1 together with ClickType None means that no knob is selected yet.
		this.ClickIndex = -1;
		this.ClickType = ClickedKnobType.None;

        // Only the angle has a fixed type here; the target's Type is taken from whatever output
        // gets linked, in AssignNode or DeserializeClass.
        this.VarAngleInput.Type = VarTypes.Float;
	}

	/// <summary>
	/// Static and shared by every instance; NormalColor and ActiveColor return these.
	/// </summary>
	public static Color ActNormalColor = new Color( 0.9215f, 0.4313f, 0.4313f );
	public static Color ActActiveColor = new Color( 0.9215f, 0.1568f, 0.1568f );

	public Texture2D FlowKnobTexture { get; set; }
	public Texture2D VarKnobTexture { get; set; }
	private OutputFlowKnob[] outputFlow;
	private InputVariableKnob[] variableInputs;

	public InputFlowKnob FlowInput;
	public OutputFlowKnob FlowOutput;
	public InputVariableKnob VarAngleInput;
	public InputVariableKnob VarTargetInput;

	public InputFlowKnob InputFlow { get { return this.FlowInput; } }
	/// <summary>
	/// Built on first read and then cached, so it holds whatever FlowOutput was at that moment; if
	/// FlowOutput is later assigned a new knob, this array keeps the old one.
	/// </summary>
	public OutputFlowKnob[] OutputFlow
	{
		get
		{
			if ( this.outputFlow == null )
			{
				this.outputFlow = new OutputFlowKnob[]{ this.FlowOutput };
			}
			return this.outputFlow;
		}
	}
	/// <summary>
	/// The constructor already fills this array; the null branch rebuilds it in the same
	/// angle-then-target order.
	/// </summary>
	public InputVariableKnob[] VariableInputs
	{
		get
		{
			if ( this.variableInputs == null )
			{
				this.variableInputs = new InputVariableKnob[2];
				this.variableInputs[0] = VarAngleInput;
				this.variableInputs[1] = VarTargetInput;
			}
			return this.variableInputs;
		}
	}

	public override Color NormalColor { get { return ActNormalColor; } }
	public override Color ActiveColor { get { return ActActiveColor; } }

	/// <summary>
	/// Subtracts the window's top-left corner because knob areas are stored relative to the node.
	/// The checks run flow input, then angle, then target, and the first hit wins, so where areas
	/// overlap the earlier knob is chosen. On a miss, ClickType and ClickIndex keep their previous
	/// values.
	/// </summary>
	public override bool CheckInputKnobClick( Vector2 mousePos )
	{
		Vector2 testPos = mousePos;
		testPos.x -= this.WindowSize.x;
		testPos.y -= this.WindowSize.y;

		if ( this.FlowInput.InteractArea.Contains( testPos ) )
		{
			this.ClickType = ClickedKnobType.InputFlow;
			this.ClickIndex = 0;
			return true;
		}

		if ( this.VarAngleInput.InteractArea.Contains( testPos ) )
		{
			this.ClickType = ClickedKnobType.InputVariable;
			this.ClickIndex = 0;
			return true;
		}

		if ( this.VarTargetInput.InteractArea.Contains( testPos ) )
		{
			this.ClickType = ClickedKnobType.InputVariable;
			this.ClickIndex = 1;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Uses the same local-coordinate test as the input check; there is only one flow output, so
	/// the index is always 0.
	/// </summary>
	public override bool CheckOutputKnobClick( Vector2 mousePos )
	{
		Vector2 testPos = mousePos;
		testPos.x -= this.WindowSize.x;
		testPos.y -= this.WindowSize.y;

		if ( this.FlowOutput.InteractArea.Contains( testPos ) )
		{
			this.ClickType = ClickedKnobType.OutputFlow;
			this.ClickIndex = 0;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Completes a link using the ClickType and ClickIndex that an earlier click check set on both
	/// this node and node. If the knob kinds do not match, nothing changes. The output-flow branch
	/// only records the successor and does not call back, which ends the exchange started by the
	/// input side.
	/// </summary>
	public override void AssignNode( NodeBase node )
	{
		if ( this.ClickType == ClickedKnobType.InputFlow )
		{
			if ( node.ClickType != ClickedKnobType.OutputFlow ) return;
			// An input holds only one ancestor, so any old link is cut on both sides before the
			// new one is stored.
			if ( this.InputFlow.Ancestor.Node != null ) this.RemoveConnection( new ConnectionInfo( ClickType, ClickIndex, this ), ConnectionInfo.zero );
			this.InputFlow.Ancestor = new ConnectionInfo( ClickedKnobType.OutputFlow, node.ClickIndex, node );
			node.AssignNode( this );
		}
		else if ( this.ClickType == ClickedKnobType.InputVariable )
		{
			if ( node.ClickType != ClickedKnobType.OutputVariable ) return;
			ConnectionInfo potentialNewConnection = new ConnectionInfo( ClickedKnobType.OutputVariable, node.ClickIndex, node );
			// The type is asked from the other node, for its own output knob.
			VarTypes t = node.InputType( potentialNewConnection );
            // The target (index 1) accepts GameObject, Vector or String, and the angle (index 0)
            // accepts only Float. For example, dropping a Vector output on the angle knob returns
            // here with nothing changed.
            if ( ( this.ClickIndex == 1 && t != VarTypes.GameObject && t != VarTypes.Vector && t != VarTypes.String ) || 
                ( this.ClickIndex == 0 && t != VarTypes.Float ) )
			{
				return;
			}
			if ( this.VariableInputs[this.ClickIndex].Ancestor.Node != null ) this.RemoveConnection( new ConnectionInfo( ClickType, ClickIndex, this ), ConnectionInfo.zero );
			this.VariableInputs[this.ClickIndex].Ancestor = potentialNewConnection;
			// Storing the linked type lets GetInstructions choose which getter to call for the
			// target.
			this.VariableInputs[this.ClickIndex].Type = t;
			node.AssignNode( this );
		}
		else if ( this.ClickType == ClickedKnobType.OutputFlow )
		{
			if ( node.ClickType != ClickedKnobType.InputFlow ) return;
			// An output can fan out to many inputs; this list is not checked for duplicates.
			this.FlowOutput.Successors.Add( new ConnectionInfo( ClickedKnobType.InputFlow, node.ClickIndex, node ) );
		}
	}

	/// <summary>
	/// Cuts one link and returns the connection it pointed to, or a default ConnectionInfo if
	/// nothing was linked. For an input, this first asks the ancestor node to drop its successor
	/// entry, passing this node plus info as the aux value, and then clears the ancestor. For the
	/// output flow, info.Node and auxInfo.Index together pick the successor entries to remove.
	/// </summary>
	public override ConnectionInfo RemoveConnection( ConnectionInfo info, ConnectionInfo auxInfo )
	{
		ConnectionInfo connectionToReturn = new ConnectionInfo();
		if ( info.ConnectionType == ClickedKnobType.InputFlow )
		{
			if ( this.InputFlow.Ancestor.Node == null ) return connectionToReturn;
			this.InputFlow.Ancestor.Node.RemoveConnection( new ConnectionInfo( this.InputFlow.Ancestor.ConnectionType, this.InputFlow.Ancestor.Index, this ), info );
			connectionToReturn = this.InputFlow.Ancestor;
			this.InputFlow.Ancestor.Node = null;
		}
		else if ( info.ConnectionType == ClickedKnobType.InputVariable )
		{
			if ( this.VariableInputs[info.Index].Ancestor.Node == null ) return connectionToReturn;
			this.VariableInputs[info.Index].Ancestor.Node.RemoveConnection( 
				new ConnectionInfo( this.VariableInputs[info.Index].Ancestor.ConnectionType, this.VariableInputs[info.Index].Ancestor.Index, this ), info );
			connectionToReturn = this.VariableInputs[info.Index].Ancestor;
			this.VariableInputs[info.Index].Ancestor.Node = null;
		}
		else if ( info.ConnectionType == ClickedKnobType.OutputFlow )
		{
			for ( int i = 0; i < this.FlowOutput.Successors.Count; i++ )
			{
				if ( this.FlowOutput.Successors[i].Node == info.Node && this.FlowOutput.Successors[i].Index == auxInfo.Index )
				{
					connectionToReturn = this.FlowOutput.Successors[i];
					this.FlowOutput.Successors.RemoveAt( i );
					// Steps back so the element that shifted into slot i is checked too; every
					// match is removed, and the last one removed is returned.
					i--;
				}
			}
		}
		return connectionToReturn;
	}

	/// <summary>
	/// Returns knob rectangles in global coordinates; any other knob kind is handled by the base.
	/// </summary>
	public override Rect GetHandleRect( ClickedKnobType type, int ind )
	{
		if ( type == ClickedKnobType.InputFlow )
		{
			return this.TransformToGlobal( this.FlowInput.InteractArea );
		}
		else if ( type == ClickedKnobType.InputVariable )
		{
			return this.TransformToGlobal( this.VariableInputs[ind].InteractArea );
		}
		else if ( type == ClickedKnobType.OutputFlow )
		{
			return this.TransformToGlobal( this.OutputFlow[ind].InteractArea );
		}
		return base.GetHandleRect( type, ind );
	}

	/// <summary>
	/// Reports the stored type of variable input info.Index; this is what another node's AssignNode
	/// reads.
	/// </summary>
	public override VarTypes InputType( ConnectionInfo info )
	{
		return this.VariableInputs[info.Index].Type;
	}

	/// <summary>
	/// Inputs are cut through RemoveConnection, which also updates their ancestors. Successors are
	/// walked from last to first, and each is asked to drop its flow input. If a successor behaves
	/// like this class's own input branch, it calls back here and removes the entry from the list
	/// being walked, and going backwards keeps the remaining indices valid.
	/// </summary>
	public override void DisconnectAll()
	{
		if ( this.FlowInput.Ancestor.Node != null )
		{
			// The node in info is null on purpose, because the input branches only read
			// ConnectionType and Index.
			RemoveConnection( new ConnectionInfo( ClickedKnobType.InputFlow, 0, null ), ConnectionInfo.zero );
		}
		for ( int i = 0; i < this.VariableInputs.Length; i++ )
		{
			if ( this.VariableInputs[i].Ancestor.Node != null )
			{
				RemoveConnection( new ConnectionInfo( ClickedKnobType.InputVariable, i, null ), ConnectionInfo.zero );
			}
		}
		for ( int j = 0; j < this.OutputFlow.Length; j++ )
		{
			if ( this.OutputFlow[j].Successors.Count > 0 )
			{
				for ( int i = this.OutputFlow[j].Successors.Count - 1; i >= 0; i-- )
				{
					ConnectionInfo ci = this.OutputFlow[j].Successors[i];
					ci.Node.RemoveConnection( new ConnectionInfo( ClickedKnobType.InputFlow, ci.Index, null ), ConnectionInfo.zero );
				}
			}
		}
	}

	/// <summary>
	/// Adds knob areas and links to the base record, saving each linked node by its
	/// SerializationIndex along with the knob type and index on that node. Flow knobs are saved
	/// with type Void, and variable inputs keep their current Type.
	/// </summary>
	public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
	{
		BehaviourTreeScriptableObject.Node_Serialized serialized = base.SerializeNode();
		serialized.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized( this.FlowInput.InteractArea, VarTypes.Void );
		if ( this.FlowInput.Ancestor.Node != null )
		{
			serialized.FlowInput.NodeIndices.Add( new BehaviourTreeScriptableObject.Connection_Serialized( this.FlowInput.Ancestor.Node.SerializationIndex, this.FlowInput.Ancestor.ConnectionType, this.FlowInput.Ancestor.Index ) );
		}
		serialized.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[this.VariableInputs.Length];
		for ( int i = 0; i < this.VariableInputs.Length; i++ )
		{
			serialized.VariableInputs[i] = new BehaviourTreeScriptableObject.IO_Serialized( this.VariableInputs[i].InteractArea, this.VariableInputs[i].Type );
			if ( this.VariableInputs[i].Ancestor.Node != null )
			{
				serialized.VariableInputs[i].NodeIndices.Add( new BehaviourTreeScriptableObject.Connection_Serialized( this.VariableInputs[i].Ancestor.Node.SerializationIndex, this.VariableInputs[i].Ancestor.ConnectionType, this.VariableInputs[i].Ancestor.Index ) );
			}
		}
		serialized.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[this.OutputFlow.Length];
		for ( int j = 0; j < this.OutputFlow.Length; j++ )
		{
			serialized.FlowOutputs[j] = new BehaviourTreeScriptableObject.IO_Serialized( this.OutputFlow[j].InteractArea, VarTypes.Void );
			for ( int i = 0; i < this.OutputFlow[j].Successors.Count; i++ )
			{
				serialized.FlowOutputs[j].NodeIndices.Add( new BehaviourTreeScriptableObject.Connection_Serialized( this.OutputFlow[j].Successors[i].Node.SerializationIndex, this.OutputFlow[j].Successors[i].ConnectionType, this.OutputFlow[j].Successors[i].Index ) );
			}
		}
		serialized.ClassType = 26;
		return serialized;
	}

	/// <summary>
	/// Reverses SerializeNode. The nodes list must already hold every node at its serialization
	/// index, because links are looked up through nodes[NodeId]. Only the first saved link of each
	/// input is read, and data.FlowOutputs and data.VariableInputs must have at least as many
	/// entries as this node has knobs.
	/// </summary>
	public override void DeserializeClass( BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes )
	{
		base.DeserializeClass( data, nodes );
		this.FlowInput.InteractArea = data.FlowInput.InteractArea;
		if ( data.FlowInput.NodeIndices.Count > 0 )
		{
			this.FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
			this.FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
			this.FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
		}
		for ( int j = 0; j < this.OutputFlow.Length; j++ )
		{
			this.OutputFlow[j].InteractArea = data.FlowOutputs[j].InteractArea;
			for ( int i = 0; i < data.FlowOutputs[j].NodeIndices.Count; i++ )
			{
				this.OutputFlow[j].Successors.Add( new ConnectionInfo( data.FlowOutputs[j].NodeIndices[i].ConnectionType, data.FlowOutputs[j].NodeIndices[i].Index, nodes[data.FlowOutputs[j].NodeIndices[i].NodeId] ) );
			}
		}
		for ( int i = 0; i < this.VariableInputs.Length; i++ )
		{
			this.VariableInputs[i].InteractArea = data.VariableInputs[i].InteractArea;
			if ( data.VariableInputs[i].NodeIndices.Count > 0 )
			{
				this.VariableInputs[i].Ancestor.Node = nodes[data.VariableInputs[i].NodeIndices[0].NodeId];
				this.VariableInputs[i].Ancestor.ConnectionType = data.VariableInputs[i].NodeIndices[0].ConnectionType;
				this.VariableInputs[i].Ancestor.Index = data.VariableInputs[i].NodeIndices[0].Index;
				// Type is restored only when a link exists; an unlinked input keeps its current
				// type.
				this.VariableInputs[i].Type = data.VariableInputs[i].VarType;
			}
		}
	}

    /// <summary>
    /// Starts from the base list and adds one Throw instruction only when both the angle and the
    /// target are linked. It then appends each flow successor's instructions in list order, depth
    /// first. If an input is unlinked, no throw is added, but the successors still run.
    /// </summary>
    public override List<EnemyActor.AIInstruction> GetInstructions( EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> instructions = base.GetInstructions(actor);
        
        if ( VarAngleInput.Ancestor.Node != null && VarTargetInput.Ancestor.Node != null )
        {
            float angle = ( VarAngleInput.Ancestor.Node as IVariableOutput ).GetFloat( VarAngleInput.Ancestor.Index, actor );
            if ( VarTargetInput.Type == VarTypes.Vector )
            {
                Vector2 target = ( VarTargetInput.Ancestor.Node as IVariableOutput ).GetVector( VarTargetInput.Ancestor.Index, actor );
                instructions.Add( new EnemyActor.AIInstruction() {
                    Target = target, Type = EnemyActor.ActionTypes.Throw, Angle = angle
                } );
            }
            else if ( VarTargetInput.Type == VarTypes.GameObject )
            {
                GameObject target = ( VarTargetInput.Ancestor.Node as IVariableOutput ).GetObject( VarTargetInput.Ancestor.Index, actor );
                // A null object adds no instruction.
                if (target != null)
                {
					// If the object has an Actor component, the throw aims at that actor's current
					// waypoint position instead of its transform.
					Actor p = target.GetComponent<Actor>(); 
					if (p != null)
					{
						instructions.Add( new EnemyActor.AIInstruction() {
							Target = p.CurrentWaypoint.Position, Type = EnemyActor.ActionTypes.Throw, Angle = angle
						} );
					}
					else
					{
        				instructions.Add( new EnemyActor.AIInstruction() {
							Target = target.transform.position, Type = EnemyActor.ActionTypes.Throw, Angle = angle
						} );
					}
        		}
            }
			else if ( VarTargetInput.Type == VarTypes.String)
			{
				// A String target is passed as a waypoint name, and Target is left at its default.
				string target = (VarTargetInput.Ancestor.Node as IVariableOutput).GetString(VarTargetInput.Ancestor.Index, actor);
                instructions.Add( new EnemyActor.AIInstruction() {
					WaypointName = target, Type = EnemyActor.ActionTypes.Throw, Angle = angle
				} );
			}
        }
        for( int i = 0; i < this.FlowOutput.Successors.Count; i++ )
        {
            List<EnemyActor.AIInstruction> newInstructions = this.FlowOutput.Successors[i].Node.GetInstructions( actor );
            // Successor results that are null or empty are skipped.
            if ( newInstructions != null && newInstructions.Count > 0 )
            {
                instructions.AddRange( newInstructions );
            }
        }
        return instructions;
    }

    /// <summary>
    /// Resets the angle to Float after the base pass, since that knob's type is fixed no matter
    /// what is linked to it.
    /// </summary>
    public override void FixVariableTypes()
    {
		base.FixVariableTypes();
        this.VarAngleInput.Type = VarTypes.Float;
    }

	//Don't delete, no intention of using this, but it needs to be declared.
    public void SetInput( int ind, bool inp, EnemyActor act ) {}
    public void SetInput( int ind, int inp, EnemyActor act ) {}
    public void SetInput( int ind, float inp, EnemyActor act ) {}
    public void SetInput( int ind, Vector2 inp, EnemyActor act ) {}
    public void SetInput( int ind, string inp, EnemyActor act ) {}
    public void SetInput( int ind, GameObject inp, EnemyActor act ) {}
}
