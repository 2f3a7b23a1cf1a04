using UnityEngine;

/// <summary>
/// Carries one int; request receivers may overwrite it.
/// </summary>
public class IntEventContext : EventContextBase
{
    public IntEventContext(MyBehaviour source, int value) : base(source)
    {
        IntValue = value;
    }

    public int IntValue;
}
