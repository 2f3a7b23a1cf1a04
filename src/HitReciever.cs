/*
 * Base for components that take shots on Spine bounding boxes. Subclasses override OnShotHit to
 * turn a hit into events and return the health removed; the base version returns 0.
 */
using Spine.Unity;
using UnityEngine;

public class HitReciever : MyBehaviour
{
    public BoundingBoxFollower BoundingBoxControl;

    public override void Start()
    {
        base.Start();

        // Falls back to the follower on the same GameObject when none was assigned.
        if (BoundingBoxControl == null)
        {
            BoundingBoxControl = GetComponent<BoundingBoxFollower>();
        }
    }

    public virtual int OnShotHit(int damage, Vector2 position, Ammo.DamageType type)
    {
        return 0;
    }

    public virtual void AddPoison(int damage, int duration)
    {
        RequestActorEventContext newContext = new RequestActorEventContext(this);
        Notify<RequestActorEvent>(newContext);
        // Poison is forwarded only if some handler supplied an actor.
        if(newContext.Act != null)
        {
            newContext.Act.AddPoison(damage, duration);
        }
    }

    // WORK WITH HEALTH METHODS

    public void SetStunned(int turns)
    {
        // Unlike Health.SetStunned, this does not check whether the object is alive.
        Notify<SetStatusEffectEvent>(new StunStatusEffectEventContext(this, turns));
    }
}
