using UnityEngine;

/// <summary>
/// This class defines the behaviour of defeating the player if they fail to respond during a timer in the chase minigame.
/// To signal the defeated state it sends out the ShowDefeatScreenEvent.
/// </summary>
public class DefeatOnTimeOut : MyBehaviour
{
    /// <summary>
    /// Standard event subscription
    /// </summary>
    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();

        this.Subscribe<TimerRunOutEvent>(OnTimerRunOut);
    }

    private void OnTimerRunOut(EventContextBase context)
    {
        // Sent up to the chase hub, which forwards ShowDefeatScreenEvent.
        this.Notify<ShowDefeatScreenEvent>(new EventContextBase(this));
    }
}
