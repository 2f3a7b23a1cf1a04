/*
 * Defines a graph node that searches for an explosive throw landing near a target and then routes
 * control to its Then or Else outputs. Evaluate samples evenly spaced throw forces between two
 * linked float inputs and uses ThrowInstance's ballistic formula to find a high and low launch
 * angle for each, keeping those with a real solution. Each kept candidate is then simulated step
 * by step with raycasts, bounce impulse and friction, and the first arc ending within 2 units of
 * the target supplies the stored force and angle. GetInstructions runs Evaluate, pushes those two
 * values into every linked variable input, and recurses into one branch. Knob handling and
 * serialization come from NodeBaseIO through the arrays filled in the constructor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SingleDynamiteTargetingNode : NodeBaseIO
{
    public InputVariableKnob VarTargetInput;

    public InputVariableKnob VarMinValInput;
    public InputVariableKnob VarMaxValInput;
    public InputVariableKnob VarStepCountInput;

    public OutputFlowKnob ThenFlowOutput;
    public OutputFlowKnob ElseFlowOutput;

    public OutputVariableKnob VarForceOutput;
    public OutputVariableKnob VarAngleOutput;

    /// <summary>
    /// Results of the last Evaluate; both are 0 when no throw was found.
    /// </summary>
    public float ThrowingAngle;
    public float ThrowingForce;

    public SingleDynamiteTargetingNode(BehaviourTreeScriptableObject tree, Vector2 pos, Texture2D varTex, Texture2D flowTex, int id) : base(tree,id)
    {
        NodeName = "Dynamite Targeting Node";
        WindowSize = new Rect(pos, new Vector2(230, 190));

        VarKnobTexture = varTex;
        FlowKnobTexture = flowTex;

        FlowInput = new InputFlowKnob();
        ThenFlowOutput = new OutputFlowKnob();
        ElseFlowOutput = new OutputFlowKnob();

        // Array order fixes the branch indices: 0 is Then, 1 is Else.
        FlowOutput = new OutputFlowKnob[] { ThenFlowOutput, ElseFlowOutput };

        VarTargetInput = new InputVariableKnob();

        VarMinValInput = new InputVariableKnob();
        VarMinValInput.VarPossibility = 4;

        VarMaxValInput = new InputVariableKnob();
        VarMaxValInput.VarPossibility = 4;

        VarStepCountInput = new InputVariableKnob();
        VarStepCountInput.VarPossibility = 1;

        VarMaxValInput.Type = VarTypes.Float;
        VarMinValInput.Type = VarTypes.Float;
        VarStepCountInput.Type = VarTypes.Int;

        VarTargetInput.VarPossibility = 56;

        // Order sets the input slot indices: target, minimum force, maximum force, step count.
        InputVariables = new InputVariableKnob[] { VarTargetInput, VarMinValInput, VarMaxValInput, VarStepCountInput };

        VarForceOutput = new OutputVariableKnob();
        VarForceOutput.Type = VarTypes.Float;

        VarAngleOutput = new OutputVariableKnob();
        VarAngleOutput.Type = VarTypes.Float;

        // Order matches GetFloat: force at 0, angle at 1.
        OutputVariables = new OutputVariableKnob[] { VarForceOutput, VarAngleOutput };

        ClickIndex = -1;
    }

    public override BehaviourTreeScriptableObject.Node_Serialized SerializeNode()
    {
        BehaviourTreeScriptableObject.Node_Serialized output = base.SerializeNode();

        // Class tag stored with the record; saved data already written carries this value.
        output.ClassType = 30;

        return output;
    }

    public override List<EnemyActor.AIInstruction> GetInstructions(EnemyActor actor)
    {
        List<EnemyActor.AIInstruction> output = base.GetInstructions(actor);

        // Evaluate must run before ForceValues so the pushed force and angle are the ones just
        // computed; when no throw is found they are pushed as 0.
        bool result = Evaluate(actor);
        ForceValues(actor);

        // Only one branch runs; the other branch's successors contribute nothing.
        if (result)
        {
            for (int i = 0; i < ThenFlowOutput.Successors.Count; i++)
            {
                List<EnemyActor.AIInstruction> instrList = ThenFlowOutput.Successors[i].Node.GetInstructions(actor);

                output.AddRange(instrList);
            }
        }
        else
        {
            for (int i = 0; i < ElseFlowOutput.Successors.Count; i++)
            {
                List<EnemyActor.AIInstruction> instrList = ElseFlowOutput.Successors[i].Node.GetInstructions(actor);

                output.AddRange(instrList);
            }
        }

        return output;
    }

    /// <summary>
    /// Pushes the current angle and force into every variable input linked to the two outputs,
    /// using each link's slot index, so downstream nodes get the values without pulling them.
    /// </summary>
    public void ForceValues(EnemyActor act)
    {
        for(int i = 0; i < VarAngleOutput.Successors.Count; i++)
        {
            (VarAngleOutput.Successors[i].Node as IVariableInput).SetInput(VarAngleOutput.Successors[i].Index, ThrowingAngle, act);
        }

        for (int i = 0; i < VarForceOutput.Successors.Count; i++)
        {
            (VarForceOutput.Successors[i].Node as IVariableInput).SetInput(VarForceOutput.Successors[i].Index, ThrowingForce, act);
        }
    }

    public bool Evaluate(EnemyActor actor)
    {
        // Reset first so a missing or unreachable target leaves both at 0.
        ThrowingForce = 0;
        ThrowingAngle = 0;

        if (VarTargetInput.Ancestor.Node == null)
            return false;

        Vector2 targetPoint = GetTarget(actor);
        // Throws start at the hip bone's x and the straight-aim bone's height.
        Vector2 throwOriginPoint = actor.WeaponController.HipBone.position;
        throwOriginPoint.y = actor.WeaponController.StraightAimBone.position.y;

        float minForce = (VarMinValInput.Ancestor.Node as IVariableOutput).GetFloat(VarMinValInput.Ancestor.Index,actor);
        float maxForce = (VarMaxValInput.Ancestor.Node as IVariableOutput).GetFloat(VarMaxValInput.Ancestor.Index, actor);
        int count = (VarStepCountInput.Ancestor.Node as IVariableOutput).GetInt(VarStepCountInput.Ancestor.Index, actor);

        // Sample spacing: with minimum 5, maximum 15 and count 5 the step is 2.5, giving forces 5,
        // 7.5, 10, 12.5 and 15.
        float stepSize = (maxForce - minForce) / (count - 1);
        
        List<ThrowInstance> listOfReachable = new List<ThrowInstance>();

        for (int i = 0; i < count; i++)
        {
            // CalculateReach uses only the magnitude of the ammo's gravity, while PathTrace uses
            // the full gravity vector.
            ThrowInstance inst = new ThrowInstance(targetPoint, minForce + stepSize * i, throwOriginPoint, actor.ExplosiveWeapon.AmmoScript.Force.Gravity.magnitude);

            if (inst.CalculateReach())
                listOfReachable.Add(inst);
        }

        // Candidates are tried in rising force order, so the weakest force whose simulated arc
        // lands is chosen.
        for(int i = 0; i < listOfReachable.Count; i++)
        {
            if (listOfReachable[i].PathTrace(actor.ExplosiveWeapon.AmmoScript.Force, 0.1f))
            {
                // Upper was left set by PathTrace to name the arc that landed.
                ThrowingAngle = listOfReachable[i].Upper ? listOfReachable[i].UpperAngle : listOfReachable[i].LowerAngle;
                ThrowingForce = listOfReachable[i].ForceSize;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Force is output 0 and angle output 1, as set by the last Evaluate, which GetInstructions
    /// runs before the Then successors read them.
    /// </summary>
    public override float GetFloat(int index, EnemyActor actor)
    {
        // Records this node in the parent tree's used list on every read.
        ParentTree.LastUsedNodes.Add(SerializationIndex);
        if (index == 0)
            return ThrowingForce;
        if (index == 1)
            return ThrowingAngle;
        // Any other index reads 0.
        return 0f;
    }

    public Vector2 GetTarget(EnemyActor act)
    {
        // The target input's type picks the source: an object's position, a waypoint looked up by
        // name in the arena's nav mesh, or otherwise a vector.
        if (VarTargetInput.Type == VarTypes.GameObject)
        {
            return (VarTargetInput.Ancestor.Node as IVariableOutput).GetObject(VarTargetInput.Ancestor.Index, act).transform.position;
        }
        else if (VarTargetInput.Type == VarTypes.String)
        {
            string waypointName = (VarTargetInput.Ancestor.Node as IVariableOutput).GetString(VarTargetInput.Ancestor.Index, act);

            return act.BattleArena.NavMesh.GetWaypointByName(waypointName).Position;
        }

        return (VarTargetInput.Ancestor.Node as IVariableOutput).GetVector(VarTargetInput.Ancestor.Index, act);
    }

    public override void FixVariableTypes()
    {
        // The base pass runs first, then these knobs are set back to their fixed types, whatever
        // it assigned.
        base.FixVariableTypes();

        VarForceOutput.Type = VarTypes.Float;
        VarAngleOutput.Type = VarTypes.Float;

        VarMaxValInput.Type = VarTypes.Float;
        VarMinValInput.Type = VarTypes.Float;
        VarStepCountInput.Type = VarTypes.Int;
    }

    /// <summary>
    /// One candidate throw at a fixed speed: CalculateReach fills the two launch angles in degrees,
    /// and PathTrace simulates them and sets Upper.
    /// </summary>
    public class ThrowInstance
    {
        public Vector2 Target;
        public float ForceSize;
        public float UpperAngle;
        public float LowerAngle;

        public Vector2 OriginPoint;

        public float Gravity;

        public bool Upper;

        public ThrowInstance(Vector2 target, float force, Vector2 origin, float gravity)
        {
            Target = target;
            ForceSize = force;

            OriginPoint = origin;
            Gravity = gravity;
        }

        /// <summary>
        /// Solves tan θ = (v² ± √(v⁴ − g(g x² + 2 y v²))) / (g x) for horizontal distance x and
        /// height y; for example, v = 10, g = 10, x = 5, y = 0 gives √7500 ≈ 86.6, so about 75°
        /// upper and 15° lower.
        /// </summary>
        public bool CalculateReach()
        {
            float v2 = Mathf.Pow(ForceSize, 2);
            Vector2 dir = Target - OriginPoint;

            float signX = Mathf.Sign(dir.x);
            // Works with a positive distance and mirrors both angles to 180 − θ afterwards for
            // targets to the left.
            dir.x *= signX;

            float dis = Mathf.Pow(v2, 2) - (2 * v2 * dir.y + Gravity * Mathf.Pow(dir.x, 2)) * Gravity;

            // A negative discriminant means the target is out of reach at this speed; zero
            // horizontal distance is rejected because the formula divides by g x.
            if (dis < 0 || Mathf.Approximately(dir.x,0))
            {
                return false;
            }

            float v4 = Mathf.Sqrt(dis);
            // 57.29578 converts radians to degrees.
            UpperAngle = Mathf.Atan((v2 + v4) / (Gravity * dir.x)) * 57.29578f;
            LowerAngle = Mathf.Atan((v2 - v4) / (Gravity * dir.x)) * 57.29578f;

            if (signX < 0)
            {
                UpperAngle = 180 - UpperAngle;
                LowerAngle = 180 - LowerAngle;
            }

            return true;
        }

        /// <summary>
        /// Tries the upper arc and then the lower, each for up to 100 steps of timeStep, and
        /// returns true at the first arc whose end point is within 2 units of the target, leaving
        /// Upper set to that arc.
        /// </summary>
        public bool PathTrace(ForceSolver solver, float timeStep = 0.1f)
        {
            Vector2 frameGrav = solver.Gravity * timeStep;

            for (int i = 0; i < 2; i++)
            {
                Vector2 pathPoint = OriginPoint;
                Upper = i == 0;
                float angle = i == 0 ? UpperAngle * Mathf.Deg2Rad : LowerAngle * Mathf.Deg2Rad;

                Vector2 pathForce = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * ForceSize;

                int maxHops = 100;
                int hopper = 0;

                Queue<Vector2> lastPoints = new Queue<Vector2>();
                lastPoints.Enqueue(pathPoint);

                List<Vector2> history = new List<Vector2>();
                history.Add(pathPoint);

                for (; hopper < maxHops; hopper++)
                {
                    // Velocity gets gravity before the position moves, and the step's displacement
                    // is velocity times timeStep.
                    pathForce += frameGrav;

                    Vector2 direction = pathForce * timeStep;

                    ForceSolver.ContactSolution sol = CalculateContact(pathPoint, direction, MasksHolder.Instance.HitBoxes, solver.Mass,
                        solver.Bounciness, solver.StaticFriction, solver.DynamicFriction);

                    if (sol.Rayhit)
                    {
                        direction = sol.Rayhit.point - pathPoint;
                        // Stops at 90% of the way to the hit point so the next raycast starts off
                        // the surface, then adds the bounce and friction responses to the
                        // velocity.
                        pathPoint += direction * 0.9f;
                        pathForce += sol.ImpulseForce;
                        pathForce += sol.FrictionForce;
                    }
                    else
                    {
                        pathPoint += direction;
                    }

                    history.Add(pathPoint);

                    lastPoints.Enqueue(pathPoint);
                    // Keeps only the last five positions; once their summed path length drops
                    // below 0.001, the throw counts as having come to rest.
                    if (lastPoints.Count > 5)
                        lastPoints.Dequeue();

                    float restDistance = CalculateDistance(lastPoints);

                    if (restDistance < 0.001f)
                    {
                        break;
                    }
                }

                if ((pathPoint - Target).magnitude <= 2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raycasts the step's displacement against the mask; on a hit while moving into the
        /// surface it returns an impulse along the normal and a friction force along the tangent,
        /// and otherwise leaves both zero.
        /// </summary>
        public ForceSolver.ContactSolution CalculateContact(Vector2 point, Vector2 direction, LayerMask mask, float mass, float bounciness,
            float staticFric, float dynaFric)
        {
            ForceSolver.ContactSolution sol = new ForceSolver.ContactSolution() { FrictionForce = Vector2.zero, ImpulseForce = Vector2.zero };

            RaycastHit2D rayH = Physics2D.Raycast(point, direction, direction.magnitude, mask);

            sol.Rayhit = rayH;

            if (rayH)
            {
                Vector2 ogDir = direction;
                float k = Vector2.Dot(ogDir, rayH.normal);

                if (k > 0)
                    return sol;

                float m = 1 / mass;
                // Impulse size is -(1 + bounciness) times the normal component, scaled by mass
                // through the division by 1/mass; a normal component of -2, bounciness 0.5 and
                // mass 1 give 3.
                float impulseMod = -(1 + bounciness) * k;
                impulseMod /= m;

                Vector2 Impulse = rayH.normal * impulseMod;
                sol.ImpulseForce = Impulse;

                Vector2 aD = (direction + (Impulse / mass));
                // The tangent is the post-impulse displacement with its normal part removed; a
                // zero tangent normalizes to zero, which makes frictMod 0 and returns early.
                Vector2 t = aD - rayH.normal * Vector2.Dot(aD, rayH.normal);
                t.Normalize();

                float frictMod = -Vector2.Dot(ogDir, t);

                frictMod /= m;
                if (Mathf.Approximately(frictMod, 0))
                    return sol;

                Vector2 finalFriction;
                // Below the static threshold the friction cancels the tangential motion fully;
                // otherwise a dynamic friction scaled by the impulse opposes the tangent
                // direction.
                if (Mathf.Abs(frictMod) < impulseMod * staticFric)
                {
                    finalFriction = frictMod * t;
                }
                else
                {
                    finalFriction = -impulseMod * t * dynaFric;
                }

                sol.FrictionForce = finalFriction;
            }

            return sol;
        }

        /// <summary>
        /// Sums the segment lengths between consecutive queued points in order; fewer than two
        /// points give 0.
        /// </summary>
        public float CalculateDistance(Queue<Vector2> queue)
        {
            float distance = 0;
            Vector2[] pts = queue.ToArray();

            for (int i = 0; i < pts.Length - 1; i++)
            {
                distance += (pts[i] - (pts[i + 1])).magnitude;
            }

            return distance;
        }

    }
}
