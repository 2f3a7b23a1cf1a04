/*
 * Event context with a single PickingUp flag set by the constructor.
 */
using UnityEngine;

public class CanonPickDropContext : EventContextBase
{
    public bool PickingUp;

    public CanonPickDropContext(MyBehaviour source, bool picking) : base(source)
    {
        PickingUp = picking;
    }
}
