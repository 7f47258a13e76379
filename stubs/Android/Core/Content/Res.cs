// Stand-in for Android.Content.Res (Resources from the host's screen settings and the app's Resource ids, Configuration, AssetManager).
using System;
using System.IO;
using Android.Util;
using AndroidStandIn;

namespace Android.Content.Res
{
    public enum Orientation { Portrait = 1, Landscape = 2 }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Shared = new Resources();
        const int StatusBarHeight = 0x01050000;

        public class NotFoundException : AndroidRuntimeException
        {
            public NotFoundException(string name) : base(name) { }
        }

        public DisplayMetrics DisplayMetrics => new DisplayMetrics
        {
            WidthPixels = Host.ScreenWidth,
            HeightPixels = Host.ScreenHeight,
            Density = Host.Density,
        };

        public Configuration Configuration => new Configuration
        {
            Orientation = Host.ScreenWidth > Host.ScreenHeight ? Orientation.Landscape : Orientation.Portrait,
        };

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defPackage == "android")
                return defType == "dimen" && name == "status_bar_height" ? StatusBarHeight : 0;
            string kind = defType == "dimen" ? "Dimension" : char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            return AppResources.IdOf(kind, name);
        }

        public int GetDimensionPixelSize(int id)
        {
            // Fixed at 24dp here; on Android the height depends on the device.
            if (id == StatusBarHeight) return (int)(24 * Host.Density + 0.5f);
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Shared = new AssetManager();

        public Stream Open(string fileName)
        {
            string path = Path.Combine(AppResources.AssetsDir, fileName);
            return File.Exists(path) ? File.OpenRead(path) : throw new Java.IO.FileNotFoundException(fileName);
        }
    }
}
