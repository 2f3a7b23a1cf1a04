using UnityEngine;

/// <summary>
/// Event context that returns a string value of the current action type.
/// </summary>
public class EnemyActionEventContext : EventContextBase
{
    public EnemyActionEventContext(MyBehaviour source, string action) : base(source)
    {
        // The action is passed as its name, not its type, so receivers compare strings.
        ActionName = action;
    }

    public string ActionName;
}
