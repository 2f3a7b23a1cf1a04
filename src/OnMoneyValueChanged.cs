using UnityEngine;

/// <summary>
/// Notification event, triggered when there is any change in the PlayerProfile's MoneyValue (Currency).
/// </summary>
public class OnMoneyValueChangedEvent : EventBase { }

/// <summary>
/// EventContext implementation <see cref="OnMoneyValueChangedEvent"/>, used to pass the current Currency value.
/// </summary>
public class OnMoneyValueChangedEventContext : EventContextBase
{
    public readonly int CurrentMoneyValue;

    public OnMoneyValueChangedEventContext(MyBehaviour eventSource, int currentMoneyValue) : base(eventSource)
    {
        // Holds the value after the change, not the difference.
        CurrentMoneyValue = currentMoneyValue;
    }
}
