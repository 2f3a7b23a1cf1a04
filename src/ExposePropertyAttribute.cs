using System;

/// <summary>
/// Marks a property to be shown in the inspector by a custom editor; it has no data of its own.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ExposePropertyAttribute : Attribute
{
}
