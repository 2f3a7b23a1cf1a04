/*
 * Empty PropertyAttribute that tags a serialized field so a property drawer can pick it out.
 */
using UnityEngine;

public class FlagEnumProperty : PropertyAttribute
{
    public FlagEnumProperty()
        : base()
    {
    }
}
