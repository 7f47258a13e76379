// Stand-in for the AndroidX parts the app names: FileProvider, ContextCompat, ActivityCompat, and namespaces only `using` lines need.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/" + file.AbsolutePath.TrimStart('/'));
    }

    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
        public static int GetColor(Context context, int id) => AndroidStandIn.AppResources.ColorOf(id);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.AppCompat.App { internal static class CoreNamespace { } }
namespace AndroidX.AppCompat.Widget { internal static class CoreNamespace { } }
namespace AndroidX.Core.Graphics { internal static class CoreNamespace { } }
namespace AndroidX.Core.Util { internal static class CoreNamespace { } }
namespace AndroidX.Core.View { internal static class CoreNamespace { } }
namespace AndroidX.Core.Widget { internal static class CoreNamespace { } }
namespace AndroidX.Lifecycle { internal static class CoreNamespace { } }
