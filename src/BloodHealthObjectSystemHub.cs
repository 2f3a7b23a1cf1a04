/*
 * Hub that adds nothing of its own and only passes BattleEnteredEvent and RespawnStartsEvent on to
 * its child components through ForwardEventToChildren.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class BloodHealthObjectSystemHub : SystemHubBase
{
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        ForwardEventToChildren<BattleEnteredEvent>();
        ForwardEventToChildren<RespawnStartsEvent>();
    }
}
