// Stand-in for the FullSerializer namespace (not FullSerializer): the game only names it in a `using` line.
namespace FullSerializer
{
    // A type is needed for the namespace to exist in the Stubs assembly.
    internal static class NamespacePlaceholder { }
}
