using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unused system that was envisioned as a controller to apply force to a set of objects. It predated the force solver.
/// </summary>
public class ConveyorBeltSystemHub : SystemHubBase
{
	public List<ForceSolver> ObjectMovements;

    public Vector2 BeltAcceleration;

    /// <summary>
    /// Standard event subscription
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnObjectEntersOrExits);
    }

    private void OnObjectEntersOrExits(EventContextBase context)
    {
        AreaEventContext c = context as AreaEventContext;
        // Only objects with a ForceSolver on the entering collider are moved by the belt.
        ForceSolver fs = c.ObjectCollider.GetComponent<ForceSolver>();
        if (fs == null)
        {
            return;
        }
        if (c.IsEntering)
        {
            // The constant velocity is keyed by this belt's game object, so leaving removes
            // exactly this belt's push.
            fs.AddVelocity(BeltAcceleration, this.gameObject, ForceSolver.ForceTypes.Constant);
            // Added once per entry, so an object that enters twice without leaving appears twice
            // in the list.
            ObjectMovements.Add(fs);
        }
        else
        {
            fs.RemoveVelocity(this.gameObject);
            ObjectMovements.Remove(fs);
        }
            

    }
}
