// Stand-in for UnityEngine.Assertions: only the namespace, which NotificationConfig imports and calls nothing of.
namespace UnityEngine.Assertions {
    /// <summary>Holds the namespace in the assembly, as a namespace without a type is not emitted.</summary>
    internal static class Namespace { }
}
