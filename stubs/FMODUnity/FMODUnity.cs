// Stand-in for FMOD's FMODUnity namespace (not FMOD): the game only names it in a `using` line.
namespace FMODUnity
{
    // A type is needed for the namespace to exist in the Stubs assembly.
    internal static class NamespacePlaceholder { }
}
