using UnityEngine;
/// <summary>
/// Event raised to denote that a Timer has started when the player sets a TB intrepretable object
/// in motion. Timer example: <see cref="SplashDyno"/>
/// </summary>
public class TimerStartEvent : EventBase
{

}
/// <summary>
/// Event raised to denote that the Timer-timer has expired.
/// </summary>
public class TimerStopEvent : EventBase
{

}

/// <summary>
/// Event raised to update the timer.
/// </summary>
public class TimerUpdateEvent : EventBase
{

}

/// <summary>
/// Event context indicating the current time a given timer has.
/// </summary>
public class TimerUpdateEventContext : EventContextBase
{
    /// <summary>
    /// TimeLeft over TimeMax gives the fill ratio, e.g. 3 of 10 seconds is 0.3.
    /// </summary>
    public TimerUpdateEventContext(MyBehaviour source, float time, float max) : base(source)
    {
        TimeLeft = time;
        TimeMax = max;
    }

    public float TimeLeft;
    public float TimeMax;
}
