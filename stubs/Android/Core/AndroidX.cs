// Stand-in for the AndroidX parts the app names: FileProvider, and namespaces only `using` lines need.
using Android.Content;

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Uses the raw path; AndroidX maps configured roots and throws for files outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/" + file.AbsolutePath.TrimStart('/'));
    }
}

namespace AndroidX.AppCompat.App { internal static class CoreNamespace { } }
namespace AndroidX.AppCompat.Widget { internal static class CoreNamespace { } }
namespace AndroidX.Core.Graphics { internal static class CoreNamespace { } }
namespace AndroidX.Core.Util { internal static class CoreNamespace { } }
namespace AndroidX.Core.View { internal static class CoreNamespace { } }
namespace AndroidX.Core.Widget { internal static class CoreNamespace { } }
namespace AndroidX.Lifecycle { internal static class CoreNamespace { } }
