/*
 * Adds plant objects to a new design on the simulated phone, from the built-in gallery by tap and
 * by drag and drop, and from the image library. The library's pictures come from a local HTTP
 * server, once the catalogue database's image urls point at it. The library test also checks that
 * settings written before a restart and a recorded purchase reach the second start, and that a
 * favourite's picture lands in the favourites zip. DesignListTests also uses NewDesign and
 * Objects.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Threading;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Data.Sqlite;
using Plugin.InAppBilling;
using ProPresenter;
using Xunit;

namespace TelnoBex.Droid.Tests
{
    public class GalleryLibraryTests
    {
        // A new design as the home screen's first button opens it: the camera dialog and the editor's tip closed.
        internal static InteractiveDesignActivity NewDesign()
        {
            Phone.Start();
            Phone.TapHomeButton(1);
            Assert.True(Host.Tap("Cancel"), Host.Screen());
            Assert.True(Host.Tap("OK"), Host.Screen());
            return MainActivity.designView;
        }

        // The canvas's object views (the handle has no item).
        internal static InteractiveDesignActivity.LayerImageView[] Objects(InteractiveDesignActivity ed)
        {
            // The editor's view holds the canvas as its first child, and the object views are
            // among the canvas's children.
            var canvas = (ViewGroup)((ViewGroup)ed.View).GetChildAt(0);
            return Enumerable.Range(0, canvas.ChildCount).Select(canvas.GetChildAt)
                .OfType<InteractiveDesignActivity.LayerImageView>().Where(v => v.dItem != null).ToArray();
        }

        /// <summary>
        /// Single fails the test when no placed object has that name, or when more than one does.
        /// </summary>
        internal static InteractiveDesignActivity.LayerImageView Placed(InteractiveDesignActivity ed, string name) =>
            Objects(ed).Single(v => v.dItem.Common == name);

        /// <summary>
        /// Depth-first search for the first view of type T, the view itself included; null when
        /// there is none.
        /// </summary>
        static T Find<T>(View v) where T : View
        {
            if (v is T t) return t;
            var g = v as ViewGroup;
            return g == null ? null : Enumerable.Range(0, g.ChildCount).Select(i => Find<T>(g.GetChildAt(i))).FirstOrDefault(f => f != null);
        }

        [Fact]
        public void GalleryTapPlacesAnObjectAndADropPlacesOneAtTheDropPoint()
        {
            var ed = NewDesign();
            Assert.True(Host.Tap("Gallery"));
            Assert.True(Phone.ScreenShows("Hardscape"));
            Assert.True(Host.Tap("Trees"));
            Assert.True(Host.Tap("Red Maple"));
            Assert.Contains(ed.Model.Items, i => i.Common == "Red Maple");
            Assert.NotNull(Placed(ed, "Red Maple"));
            // Placing an object copies its picture into the design's own Trees folder.
            Assert.True(File.Exists(Path.Combine(ed.Model.BaseDirectory, "Trees", "red_maple.png")));

            // A long press on a row drags it; the app listens on the gallery list, which covers the canvas while dragging.
            View gallery = Host.Dialogs.Last().Window.DecorView;
            ViewTree.LongClick(ViewTree.FindByText(gallery, "Blue Spruce"));
            Assert.NotNull(ViewTree.DragShadow);
            ViewTree.Drop(Find<ExpandableListView>(gallery), 1200, 500);
            // The drop point becomes both the item's stored Position and the centre of its view.
            Assert.Equal(new System.Drawing.PointF(1200, 500), ed.Model.Items.Single(i => i.Common == "Blue Spruce").Position);
            var spruce = Placed(ed, "Blue Spruce");
            Assert.Equal(1200, spruce.GetX() + spruce.Width / 2);
            Assert.Equal(500, spruce.GetY() + spruce.Height / 2);

            // The drop hid the gallery; the next Gallery tap shows it. A long press on a category row drags nothing.
            Assert.True(Host.Tap("Gallery"));
            Assert.True(Phone.ScreenShows("Hardscape"), Host.Screen());
            ViewTree.LongClick(ViewTree.FindByText(gallery, "Hardscape"));
            // Nothing is being dragged, so the drop is refused and no third object appears.
            Assert.False(ViewTree.Drop(Find<ExpandableListView>(gallery), 800, 500));
            Assert.Equal(2, Objects(ed).Length);
        }

        [Fact]
        public void LibraryListsTheZonesObjectsSearchesAndAddsAnImageToTheDesignAndFavourites()
        {
            // Zones 1 and 2 and a name chosen; the image library bought, then a new start on the same device.
            Phone.Start();
            string device = Host.Root;
            Settings z = App.Settings;
            // Zones 3 to 10 are switched off. Write saves the settings among the device's files,
            // so the next start on the same Root reads them.
            z.Zone3 = z.Zone4 = z.Zone5 = z.Zone6 = z.Zone7 = z.Zone8 = z.Zone9 = z.Zone10 = false;
            z.Name = "Ann Lee";
            z.Write();
            // The setup action points the new start at the first start's files and records the
            // image-library purchase; the welcome screen is left open.
            Phone.Start(() =>
            {
                Host.Root = device;
                CrossInAppBilling.RecordPurchaseForTest(MainActivity.ImageLibraryProductId);
            }, closeWelcome: false);
            // The trial flag clears once the purchase is seen, and the stored Settings.xml must
            // say so too.
            Host.RunUntil(() => !App.bIsInTrial);
            Assert.False(App.bIsInTrial);
            Assert.Equal(("Ann Lee", false, true), (App.Settings.Name, App.Settings.Zone3, App.Settings.Zone2));
            Assert.False((bool)XDocument.Load(Path.Combine(App.appdataDir, "Settings.xml")).Root.Element("IsInTrial"));
            Phone.TapHomeButton(1);
            Assert.True(Host.Tap("Cancel"), Host.Screen());
            // Closes the dialogs that follow with OK, stopping when none is left or none has an
            // OK.
            while (Host.Dialogs.Count > 0 && Host.Tap("OK")) { }
            var ed = MainActivity.designView;

            // Every request to the catalogue server is answered with this 40x30 PNG.
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(40, 30, Android.Graphics.Bitmap.Config.Argb8888);
            var png = new MemoryStream();
            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, png);
            var asked = new ConcurrentQueue<string>();
            // The catalogue server, on a free port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string catalogue = "127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add("http://" + catalogue + "/");
            server.Start();
            // Records each path asked for. The catch keeps the loop going through failed requests,
            // and through the error GetContext gives once the server is closed.
            new Thread(() =>
            {
                while (server.IsListening)
                    try
                    {
                        var c = server.GetContext();
                        asked.Enqueue(c.Request.Url.AbsolutePath);
                        c.Response.OutputStream.Write(png.ToArray());
                        c.Response.Close();
                    }
                    catch { }
            }) { IsBackground = true }.Start();
            using var reachable = Phone.Reachable("google.com");
            Assert.True(ObjectFinder.Instance.EnsureDatabase());
            // Pooling=False makes disposing the connection close the database file, where a pooled
            // connection would stay open.
            using (var db = new SqliteConnection("Data Source=" + App.DBFile + ";Pooling=False"))
            {
                db.Open();
                var update = db.CreateCommand();
                // Every thumbnail and full-size image url now names the local server in place of
                // images.example.
                update.CommandText = "UPDATE objects SET image_url = replace(image_url, 'images.example', $c), " +
                    "thumb_url = replace(thumb_url, 'images.example', $c)";
                update.Parameters.AddWithValue("$c", catalogue);
                update.ExecuteNonQuery();
            }

            Assert.True(Host.Tap("Library"));
            Host.Advance(1000);
            // Submitting a query that matches nothing gives the no-results screen, which Back then
            // closes.
            Find<SearchView>(Host.Dialogs.Last().Window.DecorView).SetQuery("zzz", true);
            Host.RunUntilIdle();
            Assert.True(Phone.ScreenShows("No results found"), Host.Screen());
            Assert.True(Host.Tap("Back"));
            Assert.False(Phone.ScreenShows("No results found"));

            Assert.True(Host.Tap("Trees"));
            Assert.True(Host.Tap("Deciduous"));
            Assert.True(Phone.ScreenShows("[Dialog: Results - Selected Zones (1,2)]"), Host.Screen());
            Assert.True(Phone.ScreenShows("Paper Birch"));
            Assert.False(Phone.ScreenShows("Red Maple"));
            Assert.True(Host.Tap("Paper Birch"));
            Assert.True(Phone.ScreenShows("Getting full size image"), Host.Screen());
            Host.Advance(1000);
            Assert.True(Host.RunUntil(() => Phone.ScreenShows("Add Image To Design")), Host.Screen());
            Assert.True(Host.Tap("Add Image To Design"), Host.Screen());
            var item = ed.Model.Items.Single(i => i.Common == "Paper Birch");
            Assert.True(File.Exists(Path.Combine(ed.Model.BaseDirectory, "Trees", "paper_birch.png")));
            // The item's file name is relative to the design's folder.
            Assert.Equal("Trees/paper_birch.png", item.ImageFileName);
            Assert.NotNull(Placed(ed, "Paper Birch"));
            // Both pictures were fetched from the local server, under the paths their rewritten
            // urls give.
            Assert.Contains("/library/thumbs/paper_birch.png", asked);
            Assert.Contains("/library/full/paper_birch.png", asked);

            // Yes puts the object among the favourites, whose package is a zip holding its picture
            // under Favorites/Trees.
            Assert.True(Host.Tap("Yes"), Host.Screen());
            Assert.Contains(App.ModelFavorites.Items, i => i.Common == "Paper Birch");
            using (var package = new ZipFile(App.favoritesFullPath))
                Assert.NotNull(package.GetEntry("Favorites/Trees/paper_birch.png"));
        }
    }
}
