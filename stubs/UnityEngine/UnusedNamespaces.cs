// Stand-in for Unity's UnityEngine.SocialPlatforms, .Assertions, .Playables, .AI, .U2D and the PostProcessing stack's
// UnityEngine.PostProcessing namespaces (not Unity): the game only names them in `using` lines. A type is needed for a
// namespace to exist in the Stubs assembly.
namespace UnityEngine.SocialPlatforms { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Assertions { internal static class NamespacePlaceholder { } }
namespace UnityEngine.Playables { internal static class NamespacePlaceholder { } }
namespace UnityEngine.AI { internal static class NamespacePlaceholder { } }
namespace UnityEngine.U2D { internal static class NamespacePlaceholder { } }
namespace UnityEngine.PostProcessing { internal static class NamespacePlaceholder { } }
