// Stand-in for Easy Save 2's ES2Types namespace (not Easy Save): the game only names it in `using` lines.
namespace ES2Types
{
    // A type is needed for the namespace to exist in the Stubs assembly.
    internal static class NamespacePlaceholder { }
}
