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
        // Only positive signals are sent, and only when an object enters the area.
        if (SignalToSend > 0 && eventContext.IsEntering)
        {
            Notify<SequencerSignalEvent>(new SequencerSignalEventContext(this, SignalToSend));
        }
    }
    #endregion

}
