// Stand-in for Rewired's namespace (not Rewired): the game only names it in `using` lines.
namespace Rewired
{
    // A type is needed for the namespace to exist in the Stubs assembly.
    internal static class NamespacePlaceholder { }
}
