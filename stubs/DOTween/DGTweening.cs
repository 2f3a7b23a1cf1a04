// Stand-in for DOTween's DG.Tweening namespace (not DOTween): the game only names it in a `using` line.
namespace DG.Tweening
{
    // A type is needed for the namespace to exist in the Stubs assembly.
    internal static class NamespacePlaceholder { }
}
