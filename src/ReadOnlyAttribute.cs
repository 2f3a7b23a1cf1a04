using UnityEngine;

/// <summary>
/// Marks a serialized field as shown but not editable in the inspector; it has no data of its own.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
