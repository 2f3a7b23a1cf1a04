// Stand-in for the A* Pathfinding Project's Pathfinding namespace (not that library): the game only names it in a `using` line.
namespace Pathfinding
{
    // A type is needed for the namespace to exist in the Stubs assembly.
    internal static class NamespacePlaceholder { }
}
