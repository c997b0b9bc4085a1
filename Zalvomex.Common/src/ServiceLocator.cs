using Unity;

namespace Zalvomex.Common
{
    /// <summary>
    /// Process-wide container that the platforms register their services in and the shared code
    /// resolves them from.
    /// </summary>
    public static class ServiceLocator
    {
        public static IUnityContainer Current { get; } = new UnityContainer();
    }
}
