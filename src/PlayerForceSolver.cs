/*
 * Accumulates queued forces into ResultingMotion on each pausable fixed step: impulses are added
 * once and dropped, while constant forces keep adding their direction scaled by the timeline
 * delta. ResultingMotion is not reset here, so contributions build up from step to step. The
 * collision helpers cast short rays from the collider's bottom corners against the platform mask
 * to push motion back along a surface and to apply friction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class PlayerForceSolver : MyBehaviour
{
    public enum ForceTypes
    {
        Impulse,
        Constant
    }
    public class Force
    {
        public ForceTypes ForceType;
        public Vector2 Direction;
        public Force(Vector2 dir, ForceTypes type)
        {
            ForceType = type;
            Direction = dir;
        }
    }
    /// <summary>
    /// Forces are processed in the order they were added; constant forces stay in the list
    /// indefinitely.
    /// </summary>
    public List<Force> Forces = new List<Force>();
    public Vector2 ResultingMotion;
    public BoxCollider2D CharacterCollider;
    public override void PausableFixedUpdate()
    {
        base.PausableFixedUpdate();
        ProcessForces();
    }
    public void AddForce(Vector2 direction, ForceTypes type)
    {
        Forces.Add(new Force(direction, type));
    }
    void ProcessForces()
    {
        for (int i = 0; i < Forces.Count; i++)
        {

            // Impulses add their full direction once; constant forces add their time-scaled
            // direction each step.
            switch(Forces[i].ForceType)
            {
                case ForceTypes.Impulse:
                    ResultingMotion += Forces[i].Direction;
                    // Stepping i back after RemoveAt ensures the element that shifts into slot i
                    // is not skipped; for example, with [Impulse, Constant], i becomes -1 and the
                    // loop then handles the Constant at index 0.
                    Forces.RemoveAt(i);
                    i--;
                    break;
                case ForceTypes.Constant:
                    ResultingMotion += Forces[i].Direction * Timeline.deltaTime;
                    break;
            }
        }
    }
    //make force against slopes
    //https://gamedevelopment.tutsplus.com/articles/how-to-build-a-better-2d-character-controller--cms-26414
    void ResolveCollsions()
    {
        //USE A 2 RAY CAST
        Bounds bounds = CharacterCollider.bounds;
        Vector2 lowerLeft = bounds.min;
        // The origins are raised 0.1 and the rays are 0.25 long, so ground is detected up to 0.15
        // below the collider's bottom.
        lowerLeft.y += 0.1f;
        Vector2 lowerRight = new Vector2(bounds.max.x, bounds.min.y + 0.1f);
        RaycastHit2D ret = Physics2D.Raycast(lowerLeft, Vector2.down, 0.25f, MasksHolder.Instance.PlatformMask);
        RaycastHit2D rer = Physics2D.Raycast(lowerRight, Vector2.down, 0.25f, MasksHolder.Instance.PlatformMask);
        NormalForce();
        if(ret || rer)
        {
            Friction(ret, rer);
        }
    }
    
    void NormalForce()
    {
        Bounds bounds = CharacterCollider.bounds;
        Vector2 leftMiddle = ResultingMotion.x > 0 ? new Vector2(bounds.max.x - 0.1f, bounds.min.y - 0.1f) :
            new Vector2(bounds.min.x, bounds.min.y);
        RaycastHit2D rer = Physics2D.Raycast(leftMiddle, ResultingMotion.normalized, 0.2f,
            MasksHolder.Instance.PlatformMask);
        if(rer)
        {
            // The dot product of the motion direction and the surface normal scales the motion by
            // (1 + pMag); moving straight into a surface gives -1, which cancels the motion.
            float pMag = Vector2.Dot(ResultingMotion.normalized, rer.normal.normalized);
            ResultingMotion += pMag * ResultingMotion;
        }
    }
    void Friction(RaycastHit2D ray1, RaycastHit2D ray2)
    {
        // With no meaningful horizontal motion, x is zeroed and no friction is computed.
        if(Mathf.Approximately(ResultingMotion.x, 0))
        {
            ResultingMotion.x = 0;
            return;
        }
        Collider2D col = null;
        Vector2 frictionDirection;
        if (ResultingMotion.x > 0)
        {
            if(ray1)
            {
                col = ray1.collider;
                // Rotates the surface normal a quarter turn clockwise to get the along-surface
                // direction; flat ground with normal (0,1) gives (1,0).
                frictionDirection = new Vector2(ray1.normal.y, -ray1.normal.x);
            }
            else
            {
                col = ray2.collider;
                frictionDirection = new Vector2(ray2.normal.y, -ray2.normal.x);
            }
        }
        else
        {
            if(ray2)
            {
                col = ray2.collider;
                frictionDirection = new Vector2(ray2.normal.y, -ray2.normal.x);
            }
            else
            {
                col = ray1.collider;
                frictionDirection = new Vector2(ray1.normal.y, -ray1.normal.x);
            }
        }
        frictionDirection.Normalize();
        //check if subtract from direction is approximately same as current velocity
        bool positive = true;
        if(ResultingMotion.x < 0)
        {
            positive = false;
            // Flipped for leftward motion so that the subtraction below always opposes the
            // direction of travel.
            frictionDirection *= -1;
        }
        float frictionModifier = 1;
        switch(col.tag)
        {
            case "Untagged":
                // Untagged colliders give 1.5 times the base friction.
                frictionModifier = 1.5f;
                break;
        }
        frictionDirection *= frictionModifier;
        //if changes velcoity by overshooting then just eqaul to 0
        ResultingMotion -= frictionDirection * Timeline.fixedDeltaTime;
        // Friction may stop horizontal motion but never reverse it; for example, x = 0.01 minus
        // 1.5 × 0.02 gives -0.02, which is clamped to 0.
        if((positive && ResultingMotion.x < 0) || (!positive && ResultingMotion.x > 0))
        {
            ResultingMotion.x = 0;
        }
    }
}
