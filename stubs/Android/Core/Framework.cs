// Stand-in for the framework constants and small classes: Android.Manifest, Android.Resource ids, Settings.Secure, Camera, and namespaces only `using` lines need.
using Android.Content;
using AndroidStandIn;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string NearbyWifiDevices = "android.permission.NEARBY_WIFI_DEVICES";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string Camera = "android.permission.CAMERA";
        }
    }

    // Framework resource ids (android.R.*).
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
            public const int List = 0x0102000a;
            public const int Text1 = 0x01020014;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
        }

        public sealed class Style
        {
            public const int Theme = 0x01030005;
        }
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public sealed class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Only android_id gives a value; any other name gives null, while Android returns the
            /// stored setting.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Host.DeviceId : null;
        }
    }

    // Only `using static` names it.
    public static class Telephony { }
}

namespace Android.Hardware
{
    // Only the app's aliases name these (Camera.Parameters.FocusModes is no real type).
    public class Camera : Java.Lang.Object
    {
        public class Size : Java.Lang.Object { }
        public interface IPictureCallback { }
        public interface IShutterCallback { }

        public class Parameters : Java.Lang.Object
        {
            public static class FocusModes { }
        }
    }
}

namespace Android.Icu.Text
{
    /// <summary>
    /// These are empty static classes here, while Android's classes of these names have members and
    /// instances.
    /// </summary>
    public static class CaseMap { }
    public static class Collator { }
}

namespace Android.Icu.Util
{
    public static class LocaleData { }
}

namespace Android.Animation { internal static class CoreNamespace { } }
namespace Android.Hardware.Usb { internal static class CoreNamespace { } }
namespace Android.Locations { internal static class CoreNamespace { } }
namespace Android.Renderscripts { internal static class CoreNamespace { } }
namespace Android.Speech.Tts { internal static class CoreNamespace { } }
namespace Android.Text.Method { internal static class CoreNamespace { } }
namespace Android.Text.Style { internal static class CoreNamespace { } }
