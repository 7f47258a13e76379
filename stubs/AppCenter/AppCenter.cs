// Stand-in for Microsoft.AppCenter (Analytics, Crashes): namespaces only, as the app imports them.
namespace Microsoft.AppCenter.Analytics { internal static class NamespacePlaceholder { } }
namespace Microsoft.AppCenter.Crashes { internal static class NamespacePlaceholder { } }
