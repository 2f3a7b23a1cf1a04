/*
 * Hub that passes GeneralMessageEvent on to its children in addition to its base subscriptions.
 */
using UnityEngine;

public class SequencerSystemHub : SystemHubBase
{
    #region Event Subscription
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        ForwardEventToChildren<GeneralMessageEvent>();
    }
    #endregion
}
