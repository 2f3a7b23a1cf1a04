using System.Collections.Generic;
using UnityEngine;

public class GetDemolisherActionsNode : NodeBase, IFlowInput, IVariableInput, IVariableOutput, IFlowOutput
{
	public Texture2D FlowKnobTexture { get; set; }
	public Texture2D VarKnobTexture { get; set; }
	public InputFlowKnob FlowInput;
	public InputVariableKnob VarTargetInput;
	public OutputVariableKnob VarTargetWayOutput;
	public OutputVariableKnob VarTargetAngleOutput;
	public OutputFlowKnob FlowTargetFoundOutput;
	public OutputFlowKnob FlowElseOutput;

	public class NavigationNode
	{
		public List<NavigationMesh2D.Waypoint> Road;
		public Vector2 Target;
		public Vector2 RayOffset;
		public float UpperAngle;
		public float LowerAngle;
		public bool TargetOnRight;
		public bool UseUpperAngle = true;
		/// <summary>
		/// Current is the last waypoint of the path, or null when Road is empty. Both constructors
		/// always leave at least one waypoint.
		/// </summary>
		public NavigationMesh2D.Waypoint Current { get { return (Road.Count > 0) ? Road[Road.Count - 1] : null; } }

		public NavigationNode(NavigationMesh2D.Waypoint way, Vector2 target, Vector2 rayOff)
		{
			Road = new List<NavigationMesh2D.Waypoint> { way };
			Target = target;
			RayOffset = rayOff;
		}

		/// <summary>
		/// Road is copied rather than shared, so each branch of the breadth-first search keeps its
		/// own path.
		/// </summary>
		public NavigationNode(NavigationMesh2D.Waypoint way, NavigationNode original)
		{
			Road = new List<NavigationMesh2D.Waypoint>();
			Road.AddRange(original.Road);
			Road.Add(way);
			Target = original.Target;
			RayOffset = original.RayOffset;
		}

		/// <summary>
		/// 	Gravity is not an exact equation, as there is drag and it is an inverse to the speed of the object.
		/// 	Considering that drag occurs at the beginning. I have no idea how to find an equation for that, so no thank you.
		/// 	I tried to find an equation for velocity but the closest thing I found was logaritmic functions and the ways
		/// 	this function could be written depended on the sign of the velocity, which just made the amount of information
		/// 	necessary for the problem a bit overkill. I can't be bothered to find a way to integrate that drag into
		/// 	the equations, so projectiles will not be affected by that.
		/// </summary>
		public bool CanReach(float gravity, float throwForce, Vector2 originPoint)
		{
			// Magnitude of force
			float force = Mathf.Pow(throwForce, 2);
			// Difference between Thrown Point and Target Position represented as a Vector2
			Vector2 distance = Target - originPoint;
			// Sign variable for better code readability
			float sign = Mathf.Sign(distance.x);
			// The value for Dx must be always positive, so, just in case
			float dist_mag = Mathf.Abs(distance.x);
			// Algebrical equation which calculates whether or not it is possible to reach the target given current variables
			// This equation is only considering force and gravity, but not drag or friction, as we discussed previously
			// In theory this calculates angles such that the projectile reaches the target with 0 speed on y axis
			float squaredTrajectory = Mathf.Pow(force, 2) - ((2 * force * distance.y + gravity * Mathf.Pow(dist_mag, 2)) * gravity);
			// Check if solvable, if there are no real roots then it is impossible to reach target, so return false
			// If distance on x is 0 then the equation can not be used, assuming it is impossible so return false
			if (squaredTrajectory < 0 || Mathf.Approximately(dist_mag, 0)) { return false; }
			// Calculate
			float trajectory =  Mathf.Sqrt(squaredTrajectory);
			// 2 angles are result of calculation, 1 is high, 1 is low
			UpperAngle = Mathf.Atan((force + trajectory) / (gravity * dist_mag)) * Mathf.Rad2Deg;
			LowerAngle = Mathf.Atan((force - trajectory) / (gravity * dist_mag)) * Mathf.Rad2Deg;
			TargetOnRight = sign > 0;
            // The formula is solved for a target on the right. For a target on the left the angles
            // are mirrored about the vertical, so 15° becomes 165°. The result is always in
            // degrees, measured from +x.
            if (sign < 0)
            {
                UpperAngle = 180f - UpperAngle;
                LowerAngle = 180f - LowerAngle;
            }
			// Return true as a result of equation calculations
			return true;
		}

		/// <summary>
		/// 	Due to the need for a trial and error for calculating whether or not it is pssible to reach the target, this
		/// 	algorithm was created to calculate the distance between the thrown position and the final position the projectile
		/// 	reached, if they are close enough than the projectile will reach the target from the given angle. It uses time Steps
		/// 	to make the process easier, and applies the same values used in the projectile (force, mass dynamic friction, bounciness...)
		/// 	to achieve a similar result, since not considering those values would cause very different results in the way the
		/// 	calculations work and the way the projectile works.
		/// </summary>
		public bool PathTrace(ForceSolver solver, float forceSize, float timeStep = 0.1f)
		{
			// Gravity is scaled once here, so each step adds g·dt to the velocity. The velocity is
			// then scaled by dt again to get the displacement.
			Vector2 gravity = solver.Gravity * timeStep;
			// The upper arc is tried first, then the lower one. UseUpperAngle is left matching
			// whichever arc returned true. After a false result it is left at false.
			for (int i = 0; i < 2; i++)
			{
				Vector2 simul = Current.Position + RayOffset;
				UseUpperAngle = i == 0;
				float angleRad = (i == 0) ? UpperAngle * Mathf.Deg2Rad : LowerAngle * Mathf.Deg2Rad;
				Vector2 vel = new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad)) * forceSize;
				// The trace is capped at 100 steps, about 10 seconds at the default 0.1 s step,
				// and it stops early once the projectile has come to rest.
				int maxCount = 100;
				int counter = 0;
				Queue<Vector2> lastFive = new Queue<Vector2>();
				lastFive.Enqueue(simul);
				List<Vector2> debugList = new List<Vector2>();
				debugList.Add(simul);
				while (counter < maxCount)
				{
					// Add Gravity (Gravity is multiplied by the time step so they are discrete
					vel += gravity;
					// Apparently this is how the force will be applied to the projectile
					// If you ask me would not know what this is or how is it calculated, just seems logical
					Vector2 distance = vel * timeStep;
					// Calculates contact
					var res = CalculateContact(simul, distance, MasksHolder.Instance.HitBoxes, solver.Mass, solver.Bounciness, solver.StaticFriction, solver.DynamicFriction);
					if (res.Rayhit)
					{ // If contact is true (If there is ground), teleport projectile to contact point and apply impulse forces and friction forces
						distance = res.Rayhit.point - simul;
						// Only 90% of the way to the hit point is covered, so the next raycast
						// does not start exactly on the collider surface.
						simul += distance * 0.9f;
						vel += res.ImpulseForce;
						vel += res.FrictionForce;
					}
					else
					{ // If no contact, just do normal displacement
						simul += distance;
					}
					// Add simulated point to debug lists
					debugList.Add(simul);
					lastFive.Enqueue(simul);
					// Because the queue is capped at five points, the sum covers the last four
					// moves. A total under 0.001 is taken to mean the projectile has come to rest.
					// The queue starts with one point, so the first check spans just one move.
					if (lastFive.Count > 5) { lastFive.Dequeue(); }
					// Calculate distance between points of last 5 time steps, if small it means the object
					// has either reached ground, stopped by wind or is moving in a straight line
					float total = CalculateDistance(lastFive);
					// Return values if too small.
					if (total < 0.001f) { break; }
					// Keep trying if still not small enough
					else { counter++; }
				}
				// Debug List
				DebugList(debugList, angleRad);
				// Calculate final distance between resulting points and target position
				if ((simul - Target).magnitude <= 2f)
				{
					// If close enough return true
					return true;
				}
			}
			// If everything fails return false
			return false;
		}

		public void DebugList(List<Vector2> list, float angle)
		{
			string res = angle.ToString("0.000") + " \n";
			// The last point is appended without a separator, so the list must hold at least one
			// point. PathTrace always seeds it with the start point.
			for (int i = 0; i < list.Count - 1; i++)
			{
				res += list[i].ToString("0.000") + " ;\n";
			}
			res += list[list.Count - 1].ToString("0.000");
			Debug.Log(res);
		}

		/// <summary>
		/// 	This method calculates whether or not there is a collision, given a reposition vector (direction), then calculates
		/// 	the impulse force the collision causes given the objects position, the collision point, 
		/// 	the collision normal, the object mass and the bounciness. Then calculates the friction based in the static Friction
		/// 	dynamic Friction, the object mass and the collision normal.
		/// 
		/// 	This method in particular does not use a while loop to get the impulse force closer to zero as we are only using
		/// 	single points anyways and do not have fixed starting points, so a projectile that collides with ground at the beginning
		/// 	could result in a point right in the ground.
		/// </summary>
		public ForceSolver.ContactSolution CalculateContact(Vector2 point, Vector2 direction, LayerMask mask, float mass, float bounciness, float staticFric, float dynaFric)
		{
			ForceSolver.ContactSolution sol = new ForceSolver.ContactSolution { FrictionForce = Vector2.zero, ImpulseForce = Vector2.zero };
			// Ray2*D Based on point and direction given
			RaycastHit2D ray = Physics2D.Raycast(point, direction, direction.magnitude, mask);
			// Add raycast information to return
			sol.Rayhit = ray;
			// If contact is true
			if (ray)
			{
				// Vector for better legibility
				Vector2 d = direction;
				// Calculate inner product between direction and contact normal to determine difference between angles
				float diff = Vector2.Dot(d, ray.normal);
				// If angle is 0 then it does not collide, as they are perpendicular to each other (if light direction is towards object it is negative)
				if (diff > 0) { return sol; }
				// If not execute calculations of Impulse Force
				// Objects have values that are called inverse values, Inverse Mass is 1/Mass, there are other values in physics that use this logic (ask me if you need more info)
				// Kind of useless here
				float invMass = 1f / mass;
				// Calculate increment amount to obtain contact point then magnitude of impulse force that causes the collision
				float i = -(1f + bounciness) * (diff);
				// Dividing by the inverse mass multiplies by mass. The impulse therefore grows
				// with mass, and it is added straight to the velocity in PathTrace.
				i /= invMass;
				// Multiply by normal to obtain impulse force in a vector format
				Vector2 impulseForce = ray.normal * i;
				// Add impulse force to return
				sol.ImpulseForce = impulseForce;
				// Calculate where the tangent vector, I do not know why computers can tell where a left or right perpendicular vector is, but cannot tell where an up or down perpendicular one is
				// This would be the equivalent to finding Intersection Points in Limits and Derivatives in a day to day life
				Vector2 tangent = (direction + impulseForce / mass) - ray.normal * Vector2.Dot(direction + impulseForce / mass, ray.normal);
				// Normalize it as we are only going to use the vector for direction purposes
				tangent.Normalize();
				// Friction Amount, we basically divide the Normal Force from the Tangent Force to get the Friction Amount
				float magnitude = -Vector2.Dot(d, tangent);
				// The friction magnitude is mass-scaled in the same way as the impulse.
				magnitude /= invMass;
				// When magnitude is 0 friction has been obtained, after that moment it does odd things, so return same vector if it is 0
				if (Mathf.Approximately(magnitude, 0)) { return sol; }
				// Static friction does not use normals multiplied by values, so

				Vector2 friction;
				// if according to the sliding function, it is higher than Static value
				if (Mathf.Abs(magnitude) < i * staticFric)
				{
					// Means that there is not enough power to use static friction so just use the tangent
					friction = magnitude * tangent;
				}
				else
				{
					// If dynamic friction the tangent value is scrapped and changed to Normal based
					friction = -i * tangent * dynaFric;
				}
				// Add ad multiply friction to force, this function does not use mass because of the "experiment" nature of the function
				// so it does not include a predetermined mass that could be used for calculating
				sol.FrictionForce = friction;
			}
			// Return information gathered from functions like Bounciness, Mass, Impulse Force Magnitude and Normal Resultant Force
			return sol;
		}

		public float CalculateDistance(Queue<Vector2> queue)
		{
			float res = 0;
			Vector2[] arr = queue.ToArray();
			// This returns the total polyline length of the queued points. It is 0 for fewer than
			// two points.
			for (int r = 0; r < arr.Length - 1; r++)
			{
				res += (arr[r] - arr[r + 1]).magnitude;
			}
			return res;
		}
	}

	public GetDemolisherActionsNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree, id)
	{
		NodeName = "Demolisher Node";
		WindowSize = new Rect(pos, new Vector2(260, 150));

		FlowKnobTexture = flowTex;
		VarKnobTexture = varTex;

		FlowInput = new InputFlowKnob();
		VarTargetInput = new InputVariableKnob();
		FlowTargetFoundOutput = new OutputFlowKnob();
		FlowElseOutput = new OutputFlowKnob();
		VarTargetWayOutput = new OutputVariableKnob();
		VarTargetAngleOutput = new OutputVariableKnob();

		ClickIndex = -1;
		ClickType = ClickedKnobType.None;

		VarTargetWayOutput.Type = VarTypes.String;
		VarTargetAngleOutput.Type = VarTypes.Float;
	}

	public InputFlowKnob InputFlow { get { return FlowInput; } }
	public InputVariableKnob[] VariableInputs { get { return new InputVariableKnob[] { VarTargetInput }; } }
	public OutputVariableKnob[] VariableOutputs { get { return new OutputVariableKnob[] { VarTargetWayOutput, VarTargetAngleOutput }; } }
	public OutputFlowKnob[] OutputFlow { get { return new OutputFlowKnob[] { FlowTargetFoundOutput, FlowElseOutput }; } }

	public override bool CheckInputKnobClick(Vector2 mousePos)
	{
		Vector2 pos = mousePos;
		pos.x -= WindowSize.x;
		pos.y -= WindowSize.y;

		if (FlowInput.InteractArea.Contains(pos)) { ClickType = ClickedKnobType.InputFlow; ClickIndex = 0; return true; }
		if (VarTargetInput.InteractArea.Contains(pos)) { ClickType = ClickedKnobType.InputVariable; ClickIndex = 0; return true; }
		return false;
	}

	public override bool CheckOutputKnobClick(Vector2 mousePos)
	{
		Vector2 pos = mousePos;
		pos.x -= WindowSize.x;
		pos.y -= WindowSize.y;

		for (int i = 0; i < OutputFlow.Length; i++)
		{
			if (OutputFlow[i].InteractArea.Contains(pos))
			{
				ClickType = ClickedKnobType.OutputFlow;
				ClickIndex = i;
				return true;
			}
		}

		for (int i = 0; i < VariableOutputs.Length; i++)
		{
			if (VariableOutputs[i].InteractArea.Contains(pos))
			{
				ClickType = ClickedKnobType.OutputVariable;
				ClickIndex = i;
				return true;
			}
		}
		return false;
	}

	public override void AssignNode(NodeBase node)
	{
		switch (ClickType)
		{
			case ClickedKnobType.InputFlow:
			{
				if (node.ClickType != ClickedKnobType.OutputFlow) { return; }
				// Only one ancestor is allowed on a flow input. Any existing link is removed
				// first, and both ends are then connected by calling back into the other node.
				if (FlowInput.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickType, ClickIndex), ConnectionInfo.zero); }
				FlowInput.Ancestor = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
				node.AssignNode(this);
				break;
			}
			case ClickedKnobType.InputVariable:
			{
				if (node.ClickType != ClickedKnobType.OutputVariable) { return; }
				var asuc = new ConnectionInfo(node.ClickType, node.ClickIndex, node);
				var type = node.InputType(asuc);
				// Only GameObject, Vector and String sources are accepted, and GetTarget handles
				// exactly these three. Any other type of source is refused without changing
				// anything.
				if (type != VarTypes.GameObject && type != VarTypes.Vector && type != VarTypes.String) { return; }
				if (VariableInputs[ClickIndex].Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickType, ClickIndex), ConnectionInfo.zero); }
				VariableInputs[ClickIndex].Type = type;
				VariableInputs[ClickIndex].Ancestor = asuc;
				node.AssignNode(this);
				break;
			}
			case ClickedKnobType.OutputFlow:
			{
				if (node.ClickType != ClickedKnobType.InputFlow) { return; }
				OutputFlow[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
				break;
			}
			case ClickedKnobType.OutputVariable:
			{
				if (node.ClickType != ClickedKnobType.InputVariable) { return; }
				VariableOutputs[ClickIndex].Successors.Add(new ConnectionInfo(node.ClickType, node.ClickIndex, node));
				break;
			}
		}
	}

	public override ConnectionInfo RemoveConnection(ConnectionInfo info, ConnectionInfo auxInfo)
	{
		ConnectionInfo returnValue = ConnectionInfo.zero;
		switch (info.ConnectionType)
		{
			case ClickedKnobType.InputFlow:
			{
				if (FlowInput.Ancestor.Node == null) { return returnValue; }
				FlowInput.Ancestor.Node.RemoveConnection(new ConnectionInfo(FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index, this), info);
				returnValue = FlowInput.Ancestor;
				FlowInput.Ancestor.Node = null;
				break;
			}
			case ClickedKnobType.InputVariable:
			{
				if (VariableInputs[info.Index].Ancestor.Node == null) { return returnValue; }
				VariableInputs[info.Index].Ancestor.Node.RemoveConnection(new ConnectionInfo(VariableInputs[info.Index].Ancestor.ConnectionType, VariableInputs[info.Index].Ancestor.Index, this), info);
				returnValue = VariableInputs[info.Index].Ancestor;
				VariableInputs[info.Index].Ancestor.Node = null;
				break;
			}
			case ClickedKnobType.OutputFlow:
			{
				for (int j = 0; j < OutputFlow.Length; j++)
				{
					for (int i = 0; i < OutputFlow[j].Successors.Count; i++)
					{
						if (OutputFlow[j].Successors[i].Node != info.Node) { continue; }
						if (OutputFlow[j].Successors[i].Index != auxInfo.Index) { continue; }
						returnValue = OutputFlow[j].Successors[i];
						OutputFlow[j].Successors.RemoveAt(i);
						// The index is stepped back after RemoveAt so that the element shifted
						// into slot i is still checked.
						i--;
					}
				}
				break;
			}
			case ClickedKnobType.OutputVariable:
			{
				for (int i = 0; i < VariableOutputs[info.Index].Successors.Count; i++)
				{
					if (VariableOutputs[info.Index].Successors[i].Node != info.Node) { continue; }
					if (VariableOutputs[info.Index].Successors[i].Index != auxInfo.Index) { continue; }
					returnValue = VariableOutputs[info.Index].Successors[i];
					VariableOutputs[info.Index].Successors.RemoveAt(i);
					i--;
				}
				break;
			}
		}
		return returnValue;
	}

	public override Rect GetHandleRect(ClickedKnobType type, int ind)
	{
		if (type == ClickedKnobType.InputFlow) { return TransformToGlobal(FlowInput.InteractArea); }
		else if (type == ClickedKnobType.InputVariable) { return TransformToGlobal(VariableInputs[ind].InteractArea); }
		else if (type == ClickedKnobType.OutputFlow) { return TransformToGlobal(OutputFlow[ind].InteractArea); }
		else if (type == ClickedKnobType.OutputVariable) { return TransformToGlobal(VariableOutputs[ind].InteractArea); }
		else return base.GetHandleRect(type, ind);
	}

	public override VarTypes InputType(ConnectionInfo info)
	{
		return VariableOutputs[info.Index].Type;
	}

	public override void DisconnectAll()
	{
		if (FlowInput.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow), ConnectionInfo.zero); }
		// The ConnectionInfo built here assumes index 0. That matches the single variable input.
		if (VarTargetInput.Ancestor.Node != null) { RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable), ConnectionInfo.zero); }
		for (int j = 0; j < OutputFlow.Length; j++)
		{
			if (OutputFlow[j].Successors.Count > 0)
			{
				for (int i = OutputFlow[j].Successors.Count - 1; i >= 0; i--)
				{
					ConnectionInfo am = OutputFlow[j].Successors[i];
					// Every successor is told to drop its link to this node; it calls back and removes
					// its entry from this list, so the list is walked backwards.
					am.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputFlow, am.Index), ConnectionInfo.zero);
				}
			}
		}
		for (int i = 0; i < VariableOutputs.Length; i++)
		{
			if (VariableOutputs[i].Successors.Count > 0)
			{
				for (int j = VariableOutputs[i].Successors.Count - 1; j >= 0; j--)
				{
					ConnectionInfo am = VariableOutputs[i].Successors[j];
					am.Node.RemoveConnection(new ConnectionInfo(ClickedKnobType.InputVariable, am.Index), ConnectionInfo.zero);
				}
			}
		}
	}

	public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
	{
		var output = base.SerializeNode();
		// Set Basic Information
		// Inputs
		output.FlowInput = new BehaviourTreeScriptableObject.IO_Serialized(FlowInput.InteractArea, VarTypes.Void);
		if (FlowInput.Ancestor.Node != null) { output.FlowInput.NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(FlowInput.Ancestor.Node.SerializationIndex, FlowInput.Ancestor.ConnectionType, FlowInput.Ancestor.Index)); }
		output.VariableInputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableInputs.Length];
		for (int i = 0; i < VariableInputs.Length; i++)
		{
			output.VariableInputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(VariableInputs[i].InteractArea, VariableInputs[i].Type);
			if (VariableInputs[i].Ancestor.Node != null) { output.VariableInputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(VariableInputs[i].Ancestor.Node.SerializationIndex, VariableInputs[i].Ancestor.ConnectionType, VariableInputs[i].Ancestor.Index)); }
		}
		// Outputs
		output.FlowOutputs = new BehaviourTreeScriptableObject.IO_Serialized[OutputFlow.Length];
		for (int i = 0; i < OutputFlow.Length; i++)
		{
			output.FlowOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(OutputFlow[i].InteractArea, VarTypes.Void);
			for (int j = 0; j < OutputFlow[i].Successors.Count; j++)
			{
				output.FlowOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(OutputFlow[i].Successors[j].Node.SerializationIndex, OutputFlow[i].Successors[j].ConnectionType, OutputFlow[i].Successors[j].Index));
			}
		}
		output.VariableOutputs = new BehaviourTreeScriptableObject.IO_Serialized[VariableOutputs.Length];
		for (int i = 0; i < VariableOutputs.Length; i++)
		{
			OutputVariableKnob so = VariableOutputs[i];
			output.VariableOutputs[i] = new BehaviourTreeScriptableObject.IO_Serialized(so.InteractArea, so.Type);
			for (int j = 0; j < so.Successors.Count; j++)
			{
				output.VariableOutputs[i].NodeIndices.Add(new BehaviourTreeScriptableObject.Connection_Serialized(so.Successors[j].Node.SerializationIndex, so.Successors[j].ConnectionType, so.Successors[j].Index));
			}
		}

		output.ClassType = (int)BehaviourTreeScriptableObject.NodeType.GetDemolisherActionsNode;

		return output;
	}

	public override void DeserializeClass(BehaviourTreeScriptableObject.Node_Serialized data, List<NodeBase> nodes)
	{
		base.DeserializeClass(data, nodes);

		// Set Basic Inputs
		FlowInput.InteractArea = data.FlowInput.InteractArea;
		// Only the first stored ancestor is read, since an input holds a single connection. The
		// node indices refer to positions in the nodes list.
		if (data.FlowInput.NodeIndices.Count > 0) {
			FlowInput.Ancestor.Node = nodes[data.FlowInput.NodeIndices[0].NodeId];
			FlowInput.Ancestor.ConnectionType = data.FlowInput.NodeIndices[0].ConnectionType;
			FlowInput.Ancestor.Index = data.FlowInput.NodeIndices[0].Index;
		}
		VarTargetInput.InteractArea = data.VariableInputs[0].InteractArea;
		if (data.VariableInputs[0].NodeIndices.Count > 0) {
			VarTargetInput.Ancestor.Node = nodes[data.VariableInputs[0].NodeIndices[0].NodeId];
			VarTargetInput.Ancestor.ConnectionType = data.VariableInputs[0].NodeIndices[0].ConnectionType;
			VarTargetInput.Ancestor.Index = data.VariableInputs[0].NodeIndices[0].Index;
			// The input type is restored only when a link exists. An unlinked input keeps its
			// default type.
			VarTargetInput.Type = data.VariableInputs[0].VarType;
		}

		// Set Default Outputs
		FlowTargetFoundOutput.InteractArea = data.FlowOutputs[0].InteractArea;
		if (data.FlowOutputs[0].NodeIndices.Count > 0) {
			for (int i = 0; i < data.FlowOutputs[0].NodeIndices.Count; i++)
			{
				FlowTargetFoundOutput.Successors.Add(new ConnectionInfo(data.FlowOutputs[0].NodeIndices[i].ConnectionType,data.FlowOutputs[0].NodeIndices[i].Index, nodes[data.FlowOutputs[0].NodeIndices[i].NodeId]));
			}
		}
		FlowElseOutput.InteractArea = data.FlowOutputs[1].InteractArea;
		if (data.FlowOutputs[1].NodeIndices.Count > 0) {
			for (int i = 0; i < data.FlowOutputs[1].NodeIndices.Count; i++)
			{
				FlowElseOutput.Successors.Add(new ConnectionInfo(data.FlowOutputs[1].NodeIndices[i].ConnectionType, data.FlowOutputs[1].NodeIndices[i].Index, nodes[data.FlowOutputs[1].NodeIndices[i].NodeId]));
			}
		}

		// Set Variable Outputs
		for (int j = 0; j < data.VariableOutputs.Length; j++)
		{
			OutputVariableKnob ap = VariableOutputs[j];
			ap.InteractArea = data.VariableOutputs[j].InteractArea;
			for (int i = 0; i < data.VariableOutputs[j].NodeIndices.Count; i++)
			{
				ap.Successors.Add(new ConnectionInfo(data.VariableOutputs[j].NodeIndices[i].ConnectionType, data.VariableOutputs[j].NodeIndices[i].Index, nodes[data.VariableOutputs[j].NodeIndices[i].NodeId]));
			}
		}
	}

	public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
	{
		var instructions = base.GetInstructions(actor);
		bool result = Evaluate(actor);
		// The outputs are pushed after Evaluate and before the successors run, so connected nodes
		// see this evaluation's way name and angle. When the search fails, they receive an empty
		// name and angle 0.
		ForceValues(actor);
		if (result)
		{
			for (int i = 0; i < FlowTargetFoundOutput.Successors.Count; i++)
			{
				var res = FlowTargetFoundOutput.Successors[i].Node.GetInstructions(actor);
				instructions.AddRange(res);
			}
		}
		else
		{
			for (int i = 0; i < FlowElseOutput.Successors.Count; i++)
			{
				var res = FlowElseOutput.Successors[i].Node.GetInstructions(actor);
				instructions.AddRange(res);
			}
		}
		return instructions;
	}

	public void ForceValues(EnemyActor act)
	{
		for (int i = 0; i < VarTargetWayOutput.Successors.Count; i++)
		{
			(VarTargetWayOutput.Successors[i].Node as IVariableInput).SetInput(VarTargetWayOutput.Successors[i].Index, WayName, act);
		}
		for (int i = 0; i < VarTargetAngleOutput.Successors.Count; i++)
		{
			(VarTargetAngleOutput.Successors[i].Node as IVariableInput).SetInput(VarTargetAngleOutput.Successors[i].Index, Angle, act);
		}
	}

	public bool Evaluate(EnemyActor act)
	{
		// The outputs are reset first, so a failed or unconnected evaluation never leaves stale
		// values behind.
		WayName = string.Empty;
		Angle = 0;
		if (VarTargetInput.Ancestor.Node == null) { return false; }

		Vector2 target = GetTarget(act);
		Vector2 rayStart = act.WeaponController.HipBone.position;
		rayStart.y = act.WeaponController.StraightAimBone.position.y;
		// rayStart becomes an offset from the current waypoint. It takes the hip bone's x and the
		// aim bone's y, so it can be added to any other waypoint's position to estimate the
		// release point there.
		rayStart -= act.CurrentWaypoint.Position;
		// Index of waypoints to navigate to
		var queue = new Queue<NavigationNode>();
		// Create first node
		queue.Enqueue(new NavigationNode(act.CurrentWaypoint, target, rayStart));
		// Visit list, for preventing loops
		var visitList = new List<NavigationMesh2D.Waypoint>();
		// final list, this one holds the can reach positions
		var foundList = new List<NavigationNode>();
		// Get relevant blockers and taken points
		var blockers = act.BattleArena.GetBlockingWaypoints(act);
		// Blockers are never entered at all. Taken waypoints can still be crossed, as long as they
		// are not chosen as the final spot.
		var taken = act.BattleArena.GetTakenWaypoints(act);
		// Start iteration
		while (queue.Count > 0)
		{
			// Get next point
			NavigationNode node = queue.Dequeue();
			// Add to visit list, in order to prevent loops
			visitList.Add(node.Current);
			// Calculate distance between current position and target for checking if too close
			Vector2 dist = node.Current.Position - target;
			// Check if spot is taken, and if the point is too close to target
			if (!taken.Contains(node.Current) && dist.magnitude > act.MinShootRange)
			// Check if can reach target
			{
				// The origin passed in is the candidate waypoint plus the body offset, so the
				// angles are solved from where the throw would start at that spot, not from where
				// the enemy stands now.
				if (node.CanReach(act.ExplosiveWeapon.AmmoScript.Force.Gravity.magnitude, act.ExplosiveWeapon.ThrowForce, node.Current.Position + rayStart))
				{
					foundList.Add(node);
				}
			}
			// Iterate around links
			for (int i = 0; i < node.Current.Links.Count; i++)
			{
				// No neighbours are too far away then break
				if (node.Road.Count > act.MoveSpeed) { break; }
				// Check if move is allowed by type (dash, float...)
				bool left_dir = node.Current == node.Current.Links[i].FirstPoint;
				if (!act.Motion.CanUseLink(node.Current.Links[i], left_dir)) { continue; }
				// Get next point
				NavigationMesh2D.Waypoint newWay = node.Current.Links[i].Other(node.Current);
				// If point is forbidden or has already been checked then continue
				if (blockers.Contains(newWay) || visitList.Contains(newWay)) { continue; }
				// Otherwise add to queue
				queue.Enqueue(new NavigationNode(newWay, node));
			}
		}
		// Start checking for a point, no favor on which method is used
		if (foundList.Count == 0) { return false; }
		while (foundList.Count > 0)
		{
			// Random.Range with int arguments excludes the upper bound, so the last entry of
			// foundList is never picked while two or more remain. With one entry left, Range(0, 0)
			// returns 0, so that entry is still tried.
			int index = Random.Range(0, foundList.Count - 1);
			// Each candidate is traced at most once. A failed trace removes it, so the loop always
			// ends after at most foundList.Count traces.
			if (foundList[index].PathTrace(act.ExplosiveWeapon.AmmoScript.Force, act.ExplosiveWeapon.ThrowForce, 0.1f))
			{
				WayName = foundList[index].Current.Name;
				Angle = foundList[index].UseUpperAngle ? foundList[index].UpperAngle : foundList[index].LowerAngle;
				return true;
			}
			else
			{
				foundList.RemoveAt(index);
			}
		}
		return false;
	}

	public bool GetBool(int index, EnemyActor actor)
	{
		return false;
	}

	public float GetFloat(int index, EnemyActor actor)
	{
		return 0f;
	}

	public int GetInt(int index, EnemyActor actor)
	{
		return 0;
	}

	public GameObject GetObject(int index, EnemyActor actor)
	{
		return null;
	}

	public string GetString(int index, EnemyActor actor)
	{
		return null;
	}

	public Vector2 GetVector(int index, EnemyActor actor)
	{
		return Vector2.zero;
	}

	public void SetInput(int ind, bool inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, int inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, float inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, Vector2 inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, string inp, EnemyActor act)
	{
	}

	public void SetInput(int ind, GameObject inp, EnemyActor act)
	{
	}

	public override void FixVariableTypes()
	{
		base.FixVariableTypes();
		// These outputs always have fixed types, so they are restored after the base class adjusts
		// variable types.
		VarTargetWayOutput.Type = VarTypes.String;
		VarTargetAngleOutput.Type = VarTypes.Float;
	}

	public Vector2 GetTarget(EnemyActor act)
	{
		if (VarTargetInput.Type == VarTypes.GameObject)
		{
			return (VarTargetInput.Ancestor.Node as IVariableOutput).GetObject(VarTargetInput.Ancestor.Index, act).transform.position;
		}
		else if (VarTargetInput.Type == VarTypes.String)
		{
			var name = (VarTargetInput.Ancestor.Node as IVariableOutput).GetString(VarTargetInput.Ancestor.Index, act);
			// The string input is treated as a waypoint name, and the target becomes that
			// waypoint's position.
			return act.BattleArena.NavMesh.GetWaypointByName(name).Position;
		}else
		{ 
			return (VarTargetInput.Ancestor.Node as IVariableOutput).GetVector(VarTargetInput.Ancestor.Index, act);
		}
	}

	public string WayName;
	public float Angle;

}
