/// <summary>
/// Contract for a path whose Build takes a flag choosing a full rebuild.
/// </summary>
public interface Ferr2D_IPath
{
	void Build(bool aFullRebuild);
}
