/*
 * Event context carrying a single FacingRight flag set by the constructor.
 */
using UnityEngine;

public class FacingChangesContext : EventContextBase
{
    public FacingChangesContext(MyBehaviour eventSource, bool facingRight) : base(eventSource)
    {
        FacingRight = facingRight;
    }
    public bool FacingRight { get; set; }
}
