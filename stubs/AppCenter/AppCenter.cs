// Stand-in for Microsoft.AppCenter (Analytics): namespace only, as the app imports it.
namespace Microsoft.AppCenter.Analytics { internal static class NamespacePlaceholder { } }
