using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using MonoCross.Navigation;
using TelnoBex.Controllers;

namespace ProPresenter
{
    // The application: global state, folders, settings and the small dialogs every screen uses.
    public class App : MXApplication
    {
        public static Context _lastcontext;
        public static Java.IO.File _Camerafile;
        public static Settings Settings = new Settings();

        public static bool bFirstRun = true;
        public static bool bIsInTrial = true;
        public static bool bPermissionsRun;
        public static bool bCanRun;
        public static bool bNewProject;
        public static bool bNewView;
        public static bool bResumeProject;
        public static bool bDidPause;
        public static bool bUseCamera;
        public static bool bIsHome;
        public static string sLastDesign = string.Empty;

        public static int nAppViewWidth;
        public static int nAppViewHeight;
        public static int nAdViewWidth;
        public static int nAdViewHeight;

        // No keyboard can type U+FFFF and XML cannot hold it, so no entered or stored value matches.
        public static readonly string sMagicPassword = "\uFFFF" + Guid.NewGuid().ToString("N");

        public const string sdcardFolderHome = "CyroLix";
        public const string sdcardFolderContractor = "CyroLixPro";
        public const string thumbFolder = "Thumbnails";
        public const string helpFile = "CyroLixHelp.pdf";
        public const string helpFileContractorZones = "ContractorZones.pdf";
        public const string helpFileContractorAbout = "ContractorAbout.pdf";

        static string _appdataDir, _documentDir, _thumbnailDir, _favoritesFullPath;

        // The app's private folder (Context.FilesDir); known once a context has been seen.
        public static string appdataDir
        {
            get
            {
                if (_appdataDir == null && _lastcontext != null)
                    _appdataDir = _lastcontext.FilesDir.AbsolutePath;
                return _appdataDir;
            }
        }

        // FirstRun sets the real folder; until then the home folder on external storage.
        public static string documentDir
        {
            get { return _documentDir ?? Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, sdcardFolderHome); }
            set { _documentDir = value; }
        }

        public static string thumbnailDir
        {
            get { return _thumbnailDir ?? Path.Combine(documentDir, thumbFolder); }
            set { _thumbnailDir = value; }
        }

        public static string favoritesFullPath
        {
            get { return _favoritesFullPath ?? Path.Combine(documentDir, bIsInTrial ? "Favorites.plct" : "Favorites.plcs"); }
            set { _favoritesFullPath = value; }
        }

        // Work folder for unpacked designs; the editor deletes it when it closes.
        public static string libraryDir { get { return Path.Combine(appdataDir, "Library"); } }
        public static string regDir { get { return Path.Combine(appdataDir, "Registration"); } }
        public static string DBFile { get { return Path.Combine(appdataDir, "ObjectDatabase.db"); } }

        static InteractiveDesign _modelFavorites;
        static bool _favoritesFromPackage;

        // The favourites design: unpacked on first use, again when its folder was removed (the
        // editor deletes libraryDir), and once a package appears after an empty start.
        public static InteractiveDesign ModelFavorites
        {
            get
            {
                if (_modelFavorites == null || !Directory.Exists(_modelFavorites.BaseDirectory)
                    || (!_favoritesFromPackage && FavoritesPackage() != null))
                    LoadFavorites();
                return _modelFavorites;
            }
        }

        // The user's favourites package, else the shipped copy in regDir; null when neither exists.
        static string FavoritesPackage()
        {
            if (File.Exists(favoritesFullPath)) return favoritesFullPath;
            string shipped = Path.Combine(regDir, "Favorites.plcf");
            return File.Exists(shipped) ? shipped : null;
        }

        // Unpacks the favourites package into libraryDir/Favorites and reads its layout.xml; with no
        // package, an empty favourites design in that folder.
        public static void LoadFavorites()
        {
            string package = FavoritesPackage();
            InteractiveDesign favorites = package != null ? DesignPackage.Open(package, libraryDir, "Favorites") : null;
            _favoritesFromPackage = package != null;
            if (favorites == null)
            {
                favorites = DesignPackage.Empty("Favorites", Path.Combine(libraryDir, "Favorites"));
                Directory.CreateDirectory(favorites.BaseDirectory);
            }
            _modelFavorites = favorites;
        }

        public override void OnAppLoad()
        {
            NavigationMap.Add("Home", new HomeController());
            NavigationMap.Add("Presentations", new PresentationsController());
            NavigationMap.Add("Designs", new DesignListController());
            NavigationMap.Add("Design/New", new DesignController());
            NavigationMap.Add("Design/{Title}", new DesignController());
        }

        static void OnUiThread(Context context, Action action)
        {
            if (context is Activity activity) activity.RunOnUiThread(action);
            else action();
        }

        // An OK alert on the current activity; every caller passes false for the flag.
        public static void ShowAlertDialog(string title, string msg, bool flag)
        {
            Context context = _lastcontext;
            if (context == null) return;
            OnUiThread(context, () =>
            {
                new AlertDialog.Builder(context)
                    .SetTitle(title)
                    .SetMessage(msg)
                    .SetPositiveButton("OK", (s, e) => { })
                    .Create()
                    .Show();
            });
        }

        static Context _loadingContext;

        public static void ShowLoadingView(string msg, Context context)
        {
            if (context == null) return;
            _loadingContext = context;
            AndroidHUD.AndHUD.Shared.Show(context, msg);
        }

        public static void DisposeLoadingView()
        {
            Context context = _loadingContext;
            _loadingContext = null;
            if (context != null) AndroidHUD.AndHUD.Shared.Dismiss(context);
        }

        public enum ToolType
        {
            UsePattern = 1,
            Rotate = 6
        }

        // Shows a tip; tips with a setting of their own get a button that turns that setting off.
        public static void ShowTipMessage(string title, string text, Context context, int tip = 0)
        {
            if (context == null) return;
            OnUiThread(context, () =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(context)
                    .SetTitle(title)
                    .SetMessage(text)
                    .SetPositiveButton("OK", (s, e) => { });
                if (tip == (int)ToolType.UsePattern || tip == (int)ToolType.Rotate)
                {
                    builder.SetNegativeButton("Don't Show Again", (s, e) =>
                    {
                        if (tip == (int)ToolType.UsePattern) Settings.TipUseAsPattern = false;
                        else Settings.TipRotation = false;
                        Settings.Write();
                    });
                }
                builder.Create().Show();
            });
        }

        // Whether the host of a name or URL answers on port 80 within 1.5 s.
        public static bool IsReachable(string hostOrUrl, Activity activity)
        {
            try
            {
                string host = hostOrUrl.Trim();
                int scheme = host.IndexOf("://", StringComparison.Ordinal);
                if (scheme >= 0) host = host.Substring(scheme + 3);
                int end = host.IndexOfAny(new[] { '/', ':', '?' });
                if (end >= 0) host = host.Substring(0, end);
                if (host.Length == 0) return false;

                IPAddress address = IPAddress.Parse(Java.Net.InetAddress.GetByName(host).HostAddress);
                using (TcpClient client = new TcpClient(address.AddressFamily))
                {
                    var connect = client.ConnectAsync(address, 80);
                    return connect.Wait(1500) && client.Connected;
                }
            }
            catch
            {
                return false;
            }
        }

        // The device id (Settings.Secure.ANDROID_ID); the flag is not used.
        public static string GetMACID(Activity activity, bool flag)
        {
            Context context = (Context)activity ?? _lastcontext;
            if (context == null) return string.Empty;
            return Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId) ?? string.Empty;
        }
    }
}
