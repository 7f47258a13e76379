// Stand-in for the phone and its user: starts the app, keeps the activity stack and windows, records what the app asks of the system, taps and reads the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

namespace AndroidStandIn
{
    // A list of windows that remembers the order they were shown in (Add puts the window on top).
    public sealed class WindowList<T> : List<T>
    {
        public new void Add(T window)
        {
            Remove(window);
            base.Add(window);
            Host.zOrder[window] = Interlocked.Increment(ref Host.zNext);
        }
    }

    public static partial class Host
    {
        static string packageName;
        static readonly List<Activity> activities = new List<Activity>();
        static readonly List<(int code, Activity activity, Fragment fragment)> results = new List<(int, Activity, Fragment)>();
        internal static readonly Dictionary<object, long> zOrder = new Dictionary<object, long>();
        internal static long zNext;
        internal static Application Application;

        static Host() => Defaults();

        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }
        public static float Density { get; set; }
        public static int SdkInt { get; set; }
        public static HashSet<string> DeniedPermissions { get; } = new HashSet<string>();
        public static double Latitude { get; set; }
        public static double Longitude { get; set; }
        public static string DeviceId { get; set; }
        public static string Root { get; set; }
        // The device's hosts table (name -> address), asked before DNS by Java.Net.InetAddress.
        public static Dictionary<string, string> Hosts { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // From the app's manifest in the output folder.
        public static string PackageName
        {
            get
            {
                if (packageName != null) return packageName;
                string file = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
                string name = File.Exists(file) ? (string)XDocument.Load(file).Root?.Attribute("package") : null;
                return packageName = string.IsNullOrEmpty(name) ? "com.telnobex.droid" : name;
            }
            set => packageName = value;
        }

        public static List<string> Toasts { get; } = new List<string>();
        public static List<(Intent intent, int requestCode)> Intents { get; } = new List<(Intent, int)>();
        public static List<Intent> Broadcasts { get; } = new List<Intent>();
        public static List<object> Requests { get; } = new List<object>();
        internal static readonly List<string> Gallery = new List<string>();
        public static WindowList<Dialog> Dialogs { get; } = new WindowList<Dialog>();
        public static WindowList<PopupWindow> Popups { get; } = new WindowList<PopupWindow>();

        public static Activity Current => activities.Count > 0 ? activities[activities.Count - 1] : null;

        static void Defaults()
        {
            ScreenWidth = 1920;
            ScreenHeight = 1080;
            Density = 2f;
            SdkInt = 33;
            DeniedPermissions.Clear();
            Hosts.Clear();
            Latitude = 37.4220;
            Longitude = -122.0841;
            DeviceId = "5f2c9a1e7b3d4c60";
            Root = Environment.GetEnvironmentVariable("ANDROID_STANDIN_ROOT");
            if (string.IsNullOrEmpty(Root)) Root = Path.Combine(Path.GetTempPath(), "android-standin", Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(Root);
        }

        // Starts the [Activity(MainLauncher = true)] class (and the [Application] class, once) and runs until idle.
        public static Activity Launch()
        {
            Type[] types = AppTypes();
            Type main = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)].");
            mainThreadId = Environment.CurrentManagedThreadId;
            Post(() =>
            {
                if (Application == null)
                {
                    Type app = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
                    ConstructorInfo jni = app?.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) });
                    Application = app == null ? new Application()
                        : (Application)(jni != null ? jni.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance(app));
                    Application.OnCreate();
                }
                Open(main, new Intent(Application, main).SetAction(Intent.ActionMain));
            });
            RunUntilIdle();
            return Current;
        }

        static Type[] AppTypes()
        {
            try { return AppResources.App.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        // The app's own activity types are started (posted, as Android does); any other intent is recorded for Deliver.
        internal static void StartActivity(Activity from, Fragment fragment, Intent intent, int requestCode) => OnMain(() =>
        {
            if (requestCode >= 0) results.Add((requestCode, from ?? Current, fragment));
            // Any Activity subclass is opened whether or not the manifest declares it, and every
            // other intent is only recorded, while Android throws ActivityNotFoundException when
            // no declared or installed activity matches.
            if (intent.ActivityType != null && typeof(Activity).IsAssignableFrom(intent.ActivityType))
                Post(() => Open(intent.ActivityType, intent));
            else
                Intents.Add((intent, requestCode));
        });

        /// <summary>
        /// A new instance is always pushed on top: ClearTop, NewTask and launch modes such as
        /// SingleTop are not applied here, while Android may reuse an existing activity or clear
        /// those above it.
        /// </summary>
        static void Open(Type type, Intent intent)
        {
            Activity previous = Current;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (previous?.State == 3) previous.PerformPause();
            activities.Add(activity);
            activity.PerformCreate();
            if (!activity.IsFinishing)
            {
                activity.PerformStart(false);
                activity.PerformPostCreate();
                activity.PerformResume();
            }
            if (previous == null) return;
            if (previous.State == 2) previous.PerformStop();
            if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true || previous.Intent != null && (previous.Intent.Flags & ActivityFlags.NoHistory) != 0)
                previous.Finish();
        }

        // Pause, bring the one below back, stop, destroy.
        internal static void Finish(Activity activity)
        {
            int i = activities.IndexOf(activity);
            if (i < 0) return;
            if (activity.State == 3) activity.PerformPause();
            activities.RemoveAt(i);
            Activity below = i == activities.Count ? Current : null;
            if (below?.State == 1) below.PerformStart(true);
            if (below?.State == 2) below.PerformResume();
            if (activity.State == 2) activity.PerformStop();
            if (activity.State > 0) activity.PerformDestroy();
        }

        /// <summary>
        /// Every permission not listed in DeniedPermissions is granted at once, without the dialog
        /// Android shows the user.
        /// </summary>
        internal static Permission[] Answer(string[] permissions) =>
            permissions.Select(p => DeniedPermissions.Contains(p) ? Permission.Denied : Permission.Granted).ToArray();

        // Answers a StartActivityForResult (the activity or fragment that asked gets OnActivityResult); false when none asked with that code.
        public static bool Deliver(int requestCode, Result result, Intent data)
        {
            int i = results.FindLastIndex(r => r.code == requestCode);
            if (i < 0) return false;
            var (code, activity, fragment) = results[i];
            results.RemoveAt(i);
            // The result goes straight to the requester whatever its lifecycle state, while
            // Android delivers it just before the requesting activity resumes.
            Post(() =>
            {
                if (fragment != null) fragment.OnActivityResult(code, result, data);
                else activity.DispatchActivityResult(code, result, data);
            });
            RunUntilIdle();
            return true;
        }

        // Puts a picture into the media store; its content Uri is what a gallery pick answers.
        public static Android.Net.Uri AddToGallery(string path)
        {
            Gallery.Add(path);
            return Android.Net.Uri.Parse("content://media/external/images/media/" + Gallery.Count);
        }

        internal static Window NewWindow(Context context)
        {
            var window = new Window(context);
            window.DecorView.Id = Android.Resource.Id.Content;
            return window;
        }

        internal static void SetContent(Window window, View view)
        {
            var decor = (ViewGroup)window.DecorView;
            decor.RemoveAllViews();
            decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        static void LayoutWindows()
        {
            Activity a = Current;
            // The activity's decor view gets the whole screen here, with no room taken by a status
            // or navigation bar as on Android.
            if (a != null) ViewTree.LayoutWindow(a.Window.DecorView, ScreenWidth, ScreenHeight);
            foreach (Dialog d in Dialogs.ToArray())
            {
                WindowManagerLayoutParams at = d.Window.Attributes;
                ViewTree.LayoutWindow(d.Window.DecorView, at.Width > 0 ? at.Width : ScreenWidth, at.Height > 0 ? at.Height : ScreenHeight);
            }
            foreach (PopupWindow p in Popups.ToArray())
                if (p.ContentView != null) ViewTree.LayoutWindow(p.ContentView, p.Width > 0 ? p.Width : ScreenWidth, p.Height > 0 ? p.Height : ScreenHeight);
        }

        // Showing windows, top first; dialogs and the activity are modal, popups let taps through.
        static List<(View root, bool modal, string label)> Windows()
        {
            var list = new List<(long z, View root, bool modal, string label)>();
            foreach (Dialog d in Dialogs)
                if (d.Visible)
                    list.Add((zOrder.GetValueOrDefault(d), d.Window.DecorView, true,
                        d.Title != null && !d.Window.HasFeature(WindowFeatures.NoTitle) ? "[Dialog: " + d.Title + "]" : "[Dialog]"));
            foreach (PopupWindow p in Popups)
                if (p.ContentView != null) list.Add((zOrder.GetValueOrDefault(p), p.ContentView, false, "[Popup]"));
            var windows = list.OrderByDescending(w => w.z).Select(w => (w.root, w.modal, w.label)).ToList();
            if (Current != null) windows.Add((Current.Window.DecorView, true, "[" + Current.GetType().Name + "]"));
            return windows;
        }

        // Clicks the view, list row or button showing text in the top window (or through popups to the window below); false when none.
        public static bool Tap(string text)
        {
            LayoutWindows();
            View target = null;
            foreach (var (root, modal, _) in Windows())
                if ((target = ViewTree.FindByText(root, text)) != null || modal) break;
            if (target == null) return false;
            Post(() => ViewTree.Click(target));
            RunUntilIdle();
            return true;
        }

        // The back key: the top dialog (cancelled when cancelable), else the foreground activity.
        public static void Back()
        {
            Post(() =>
            {
                Dialog top = Dialogs.Where(d => d.Visible).OrderBy(d => zOrder.GetValueOrDefault(d)).LastOrDefault();
                if (top != null) top.OnBackPressed();
                else Current?.OnBackPressed();
            });
            RunUntilIdle();
        }

        // The home key: the foreground activity (and its fragments) paused and stopped.
        public static void Home()
        {
            Post(() =>
            {
                Activity a = Current;
                if (a?.State == 3) a.PerformPause();
                if (a?.State == 2) a.PerformStop();
            });
            RunUntilIdle();
        }

        // The app's icon tapped again: the stopped foreground activity restarted and resumed.
        public static void Reopen()
        {
            Post(() =>
            {
                Activity a = Current;
                if (a?.State == 1) a.PerformStart(true);
                if (a?.State == 2) a.PerformResume();
            });
            RunUntilIdle();
        }

        // The top window and what lies under it, bottom first, then the last toast.
        public static string Screen()
        {
            LayoutWindows();
            var sb = new StringBuilder();
            var windows = Windows();
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                sb.AppendLine(windows[i].label);
                ViewTree.Dump(windows[i].root, sb);
            }
            if (Toasts.Count > 0) sb.AppendLine("[Toast] " + Toasts[Toasts.Count - 1]);
            return sb.ToString();
        }

        // Starts afresh: activities finished, windows, queue and records (purchases too) cleared, settings back to defaults (a new device folder).
        public static void Reset()
        {
            Run(() =>
            {
                for (int i = activities.Count - 1; i >= 0; i--)
                {
                    Activity a = activities[i];
                    try
                    {
                        if (a.State == 3) a.PerformPause();
                        if (a.State == 2) a.PerformStop();
                        if (a.State > 0) a.PerformDestroy();
                    }
                    catch (Exception) { }
                }
            });
            lock (gate) queue.Clear();
            activities.Clear();
            results.Clear();
            Dialogs.Clear();
            Popups.Clear();
            zOrder.Clear();
            Toasts.Clear();
            Intents.Clear();
            Broadcasts.Clear();
            lock (Requests) Requests.Clear();
            Gallery.Clear();
            lock (Plugin.InAppBilling.CrossInAppBilling.Current.Recorded) Plugin.InAppBilling.CrossInAppBilling.Current.Recorded.Clear();
            Application = null;
            Interlocked.Exchange(ref now, 0);
            poolBaseline = PoolThreadsInUse();
            Defaults();
        }
    }
}
