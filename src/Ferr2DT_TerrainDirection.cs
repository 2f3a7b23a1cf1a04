/// <summary>
/// Four side directions plus None, which is set to 100 instead of following Bottom's 3.
/// </summary>
public enum Ferr2DT_TerrainDirection
{
    Top,
    Left,
    Right,
    Bottom,
    None = 100
}
