// Stand-in for android.content.Context / ContextWrapper (resources, storage folders, permissions, services) and the dialog interface types.
using System;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;
using AndroidStandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        public virtual Resources Resources => Resources.Shared;
        public virtual AssetManager Assets => AssetManager.Shared;
        public virtual string PackageName => Host.PackageName;
        public virtual PackageManager PackageManager => PackageManager.Shared;
        public virtual ContentResolver ContentResolver => new ContentResolver(this);
        public virtual Context ApplicationContext => (Context)Host.Application ?? this;

        /// <summary>
        /// Every other service name gives null here, while Android returns its system services.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? LayoutInflater.FromContext(this) : null;

        public virtual Permission CheckSelfPermission(string permission) =>
            Host.DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;

        // A scan request puts an existing picture file into the media store, as the media scanner would.
        public virtual void SendBroadcast(Intent intent)
        {
            Host.OnMain(() =>
            {
                Host.Broadcasts.Add(intent);
                string path = intent.Data?.Path;
                // Only .jpg, .jpeg and .png files are added; the Android media scanner also
                // indexes other images, audio and video.
                if (intent.Action == Intent.ActionMediaScannerScanFile && path != null && File.Exists(path) && !Host.Gallery.Contains(path)
                    && Array.IndexOf(new[] { ".jpg", ".jpeg", ".png" }, Path.GetExtension(path).ToLowerInvariant()) >= 0)
                    Host.Gallery.Add(path);
            });
        }

        // Outside an activity Android refuses a start without NewTask.
        public virtual void StartActivity(Intent intent)
        {
            if ((intent.Flags & ActivityFlags.NewTask) == 0)
                throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            Host.StartActivity(null, null, intent, -1);
        }

        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            Folder(Path.Combine(Host.Root, "sdcard", "Android", "data", PackageName, "files", type ?? ""));

        public virtual Java.IO.File FilesDir => Folder(Path.Combine(Host.Root, "data", "data", PackageName, "files"));

        static Java.IO.File Folder(string path)
        {
            Directory.CreateDirectory(path);
            return new Java.IO.File(path.TrimEnd(Path.DirectorySeparatorChar));
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        /// <summary>
        /// Nothing is forwarded to the base context here; unlike Android's ContextWrapper, every
        /// member keeps the Context default.
        /// </summary>
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public Context BaseContext { get; }
    }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}
