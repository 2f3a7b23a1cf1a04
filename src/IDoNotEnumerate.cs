// Marker: UI components that GUIControl leaves out of its component list (Hide and Show skip them).
public interface IDoNotEnumerate
{
}
