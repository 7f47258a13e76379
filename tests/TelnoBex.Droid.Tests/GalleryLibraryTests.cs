using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Data.Sqlite;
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
            var canvas = (ViewGroup)((ViewGroup)ed.View).GetChildAt(0);
            return Enumerable.Range(0, canvas.ChildCount).Select(canvas.GetChildAt)
                .OfType<InteractiveDesignActivity.LayerImageView>().Where(v => v.dItem != null).ToArray();
        }

        internal static InteractiveDesignActivity.LayerImageView Placed(InteractiveDesignActivity ed, string name) =>
            Objects(ed).Single(v => v.dItem.Common == name);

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
            Assert.True(File.Exists(Path.Combine(ed.Model.BaseDirectory, "Trees", "red_maple.png")));

            // A long press on a row drags it; the app listens on the gallery list, which covers the canvas while dragging.
            View gallery = Host.Dialogs.Last().Window.DecorView;
            ViewTree.LongClick(ViewTree.FindByText(gallery, "Blue Spruce"));
            Assert.NotNull(ViewTree.DragShadow);
            ViewTree.Drop(Find<ExpandableListView>(gallery), 1200, 500);
            Assert.Equal(new System.Drawing.PointF(1200, 500), ed.Model.Items.Single(i => i.Common == "Blue Spruce").Position);
            var spruce = Placed(ed, "Blue Spruce");
            Assert.Equal(1200, spruce.GetX() + spruce.Width / 2);
            Assert.Equal(500, spruce.GetY() + spruce.Height / 2);
        }

        [Fact]
        public void LibraryListsTheZonesObjectsSearchesAndAddsAnImageToTheDesignAndFavourites()
        {
            var ed = NewDesign();
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(40, 30, Android.Graphics.Bitmap.Config.Argb8888);
            var png = new MemoryStream();
            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, png);
            var asked = new ConcurrentQueue<string>();
            // The catalogue server on port 80, which also answers the job's reachability check of google.com.
            using var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:80/");
            server.Start();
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
            Host.Hosts["google.com"] = "127.0.0.1";
            Assert.True(ObjectFinder.Instance.EnsureDatabase());
            using (var db = new SqliteConnection("Data Source=" + App.DBFile + ";Pooling=False"))
            {
                db.Open();
                var update = db.CreateCommand();
                update.CommandText = "UPDATE objects SET image_url = replace(image_url, 'images.example', '127.0.0.1'), " +
                    "thumb_url = replace(thumb_url, 'images.example', '127.0.0.1')";
                update.ExecuteNonQuery();
            }
            Settings z = App.Settings;
            z.Zone3 = z.Zone4 = z.Zone5 = z.Zone6 = z.Zone7 = z.Zone8 = z.Zone9 = z.Zone10 = false;

            Assert.True(Host.Tap("Library"));
            Host.Advance(1000);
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
            Assert.True(Host.Tap("Add Image To Design"), Host.Screen());
            var item = ed.Model.Items.Single(i => i.Common == "Paper Birch");
            Assert.True(File.Exists(Path.Combine(ed.Model.BaseDirectory, "Trees", "paper_birch.png")));
            Assert.Equal("Trees/paper_birch.png", item.ImageFileName);
            Assert.NotNull(Placed(ed, "Paper Birch"));
            Assert.Contains("/library/thumbs/paper_birch.png", asked);
            Assert.Contains("/library/full/paper_birch.png", asked);

            Assert.True(Host.Tap("Yes"), Host.Screen());
            Assert.Contains(App.ModelFavorites.Items, i => i.Common == "Paper Birch");
            using (var package = new ZipFile(App.favoritesFullPath))
                Assert.NotNull(package.GetEntry("Favorites/Trees/paper_birch.png"));
        }
    }
}
