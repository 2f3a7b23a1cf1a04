/*
 * Passes damage-to-area events on through ForwardEvent and adds no behaviour of its own.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using Spine.Unity;

public class DynamiteSystemHub : SystemHub
{
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        this.ForwardEvent<DamageIsDealtToAreaEvent>();
    }
}
