using UnityEngine;

/// <summary>
/// Use this component to send a Signal based on an AreaEnterExitTrigger.
/// </summary>
public class TriggerSequencerSignal : MyBehaviour
{
    public int SignalToSend;

    #region Event Subscription
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<ObjectEntersOrExitsAreaEvent>(OnObjectEnters);
    }
    #endregion

    #region Event Receivers
    private void OnObjectEnters(EventContextBase context)
    {
        AreaEventContext eventContext = context as AreaEventContext;
        // Only positive signals are sent; any area enter or exit event this component receives
        // sends the signal.
        if (SignalToSend > 0)
        {
            Notify<SequencerSignalEvent>(new SequencerSignalEventContext(this, SignalToSend));
        }
    }
    #endregion

}
