using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.Graphics;
using AndroidStandIn;
using ProPresenter;
using Xamarin.Essentials;
using Xunit;

namespace TelnoBex.Droid.Tests
{
    public class HelpLocateShareTests
    {
        [Fact]
        public void HelpOpensAPresentFileInThePdfViewerAndOffersToDownloadAMissingOne()
        {
            Phone.Start();
            // The update check asks www.ntp.org; here it is the device itself, and a file over 500 kB is current.
            Host.Hosts["www.ntp.org"] = "127.0.0.1";
            // 600000 bytes clears that size, so tapping Help opens this file instead of prompting
            // for a download.
            File.WriteAllBytes(Phone.DocumentFile(App.helpFile), new byte[600000]);

            // The first tap opens the Help menu and the second picks its Help entry; Host.Screen()
            // is the failure message.
            Assert.True(Host.Tap("Help"));
            Assert.True(Host.Tap("Help"), Host.Screen());
            // Exactly one intent must have been launched; the request code beside it is not needed
            // here.
            var (intent, _) = Assert.Single(Host.Intents);
            Assert.Equal(Android.Content.Intent.ActionView, intent.Action);
            Assert.Equal("application/pdf", intent.Type);
            Assert.EndsWith(App.helpFile, intent.Data.ToString());

            // The zone maps are not on the device: the download prompt.
            Assert.True(Host.Tap("Help"));
            Assert.True(Host.Tap("Climate Zone Maps"));
            Assert.True(Phone.ScreenShows("Press OK To Download The Current Help Documents"), Host.Screen());

            // Yes: the FTP download runs beside the main thread, which answers while the server is slow
            // (on 127.0.0.2, beside stubs/servers/start's server on 127.0.0.1).
            Host.Hosts["images.vendor.example"] = "127.0.0.2";
            // This listener takes the FTP connection on port 21 but never answers it, so the
            // download stays waiting.
            var ftp = new TcpListener(IPAddress.Parse("127.0.0.2"), 21);
            ftp.Start();
            bool answered = false;
            // On connection it posts a signal to the main thread and waits up to 3000 ms for it.
            // answered becomes true only if the main thread runs while the download is blocked.
            // The socket and listener are then closed, which ends the download.
            ftp.AcceptSocketAsync().ContinueWith(t =>
            {
                var ui = new ManualResetEventSlim();
                Host.Post(ui.Set);
                answered = ui.Wait(3000);
                t.Result.Close();
                ftp.Stop();
            });
            // The reachability check must pass before the download starts. A null from Reachable
            // is allowed by using.
            using (Phone.Reachable("www.ntp.org"))
            {
                Assert.True(Host.Tap("Yes"));
                // Moves host time on 1000 ms so that delayed work after Yes runs.
                Host.Advance(1000);
            }
            // RunUntil keeps running the main thread, which the posted signal above needs in order
            // to fire.
            Assert.True(Host.RunUntil(() => answered));
        }

        [Fact]
        public void LocateShowsTheLocatorPageForThePositionOrAsksForPermission()
        {
            Phone.Start();
            using (Phone.Reachable("www.vendor.example"))
            {
                // No position: the alerts, and the loading view gone.
                Host.Latitude = double.NaN;
                // Home button 4 is Locate.
                Phone.TapHomeButton(4);
                Assert.False(Phone.ScreenShows("Finding location"), Host.Screen());
                // Each tap closes one alert, and the loop stops once no OK button is left.
                while (Host.Tap("OK")) { }

                Host.Latitude = 51.5;
                Host.Longitude = -0.25;
                Phone.TapHomeButton(4);
                string screen = Host.Screen();
                Assert.Contains("[Dialog: RalraDex Locator]", screen);
                // The page address carries the latitude and longitude exactly as set above, with a
                // distance of 100.
                Assert.Contains("WebView http://vendor.example/IMX/App_Locate/Trac.php?Lat=51.5&Long=-0.25&Dist=100", screen);
            }

            // beforeLaunch runs after the reset and before launch, so the denial is in force from
            // the start.
            Phone.Start(() => Host.DeniedPermissions.Add(Android.Manifest.Permission.AccessFineLocation));
            Phone.TapHomeButton(4);
            Assert.True(Phone.ScreenShows("[Dialog: Permissions Needed]"), Host.Screen());

            // Android 12 has no NEARBY_WIFI_DEVICES and so never grants it; location is enough there.
            Phone.Start(() => { Host.SdkInt = 32; Host.DeniedPermissions.Add(Android.Manifest.Permission.NearbyWifiDevices); });
            using (Phone.Reachable("www.vendor.example"))
            {
                Phone.TapHomeButton(4);
                Assert.True(Phone.ScreenShows("[Dialog: RalraDex Locator]"), Host.Screen());
            }
        }

        [Fact]
        public void ShareListsTheSavedDesignsAndSharesThePickedOnesPicture()
        {
            Phone.Start();
            // Two saved designs, but only Garden gets a thumbnail below.
            File.WriteAllBytes(Phone.DocumentFile("Garden.plcd"), new byte[10]);
            File.WriteAllBytes(Phone.DocumentFile("Bare.plcd"), new byte[10]);
            // An 80 by 60 bitmap saved as a quality 90 JPEG under the lower-case name the app
            // looks up.
            using (var bitmap = Bitmap.CreateBitmap(80, 60, Bitmap.Config.Argb8888))
            using (var file = File.Create(System.IO.Path.Combine(App.thumbnailDir, "garden.jpg")))
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, file);

            // Home button 3 is Share.
            Phone.TapHomeButton(3);
            Assert.True(Phone.ScreenShows("Bare"), Host.Screen());
            Assert.True(Host.Tap("Garden"), Host.Screen());
            // The tap must have made exactly one request, and it must be a file share.
            var request = Assert.IsType<ShareFileRequest>(Assert.Single(Host.Requests));
            Assert.Equal("garden.jpg", System.IO.Path.GetFileName(request.File.FullPath));
            // The shared file must decode as an image.
            Assert.NotNull(BitmapFactory.DecodeFile(request.File.FullPath));

            Phone.TapHomeButton(3);
            Assert.True(Host.Tap("Bare"));
            // Bare has no thumbnail, so the share ends in a toast asking for a save.
            Assert.Contains("Please Save Design", Host.Toasts.Last());
        }
    }
}
