/*
 * Event context pairing an actor GameObject with a LeaningOut flag, both set by the constructor.
 */
using UnityEngine;

public class LeaningEventContext : EventContextBase
{
    public GameObject Actor;
    public bool LeaningOut;
    public LeaningEventContext(MyBehaviour source, GameObject actor, bool leaningOut) : base(source)
    {
        Actor = actor;
        LeaningOut = leaningOut;
    }
}
