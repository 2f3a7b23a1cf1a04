using UnityEngine;

/// <summary>
/// Sent when the primary weapon starts being drawn; ByDirective is true when a directive ordered the draw.
/// </summary>
public class DrawStartContext : EventContextBase
{
    public DrawStartContext(MyBehaviour source, bool byDirective = false) : base(source)
    {
        ByDirective = byDirective;
    }

    public bool ByDirective;
}
