/// <summary>
/// Marker: UI components that GUIControl leaves out of its component list (Hide and Show skip them).
/// </summary>
public interface IDoNotEnumerate
{
}
