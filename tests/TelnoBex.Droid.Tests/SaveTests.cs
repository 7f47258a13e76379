/*
 * Tests for saving designs: name checks in Save As, the contents of the package and its thumbnail,
 * refusal of an existing name, the save prompt on leaving (including saves that fail), autosave
 * when the editor stops, and the Send menu's email and gallery exports. Packages are read as
 * password-protected zips with SharpZipLib, and LayoutItems lists the item names from the design's
 * layout.xml in document order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using ICSharpCode.SharpZipLib.Zip;
using ProPresenter;
using Xunit;
using static TelnoBex.Droid.InteractiveDesignActivity;

namespace TelnoBex.Droid.Tests
{
    public class SaveTests
    {
        // A new design (camera dialog cancelled, tips closed) with a tree from the favourites gallery.
        static void NewDesignWith(string tree)
        {
            Phone.Start();
            Phone.TapHomeButton(1);
            Assert.True(Host.Tap("Cancel"));
            // Closes dialogs one OK at a time, and stops when none is open or none has OK.
            while (Host.Dialogs.Count > 0 && Host.Tap("OK")) { }
            PlaceTree(tree);
        }

        static void PlaceTree(string tree)
        {
            Assert.True(Host.Tap("Gallery"));
            // If the tree is not in the view that opens, the Trees category is opened first.
            if (!Phone.ScreenShows(tree)) Assert.True(Host.Tap("Trees"));
            Assert.True(Host.Tap(tree), Host.Screen());
            Host.Back();
        }

        /// <summary>
        /// The first text field in a depth-first walk, or null.
        /// </summary>
        static EditText Field(View v) => v is EditText e ? e
            : v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).Select(i => Field(g.GetChildAt(i))).FirstOrDefault(f => f != null) : null;

        static void SaveAs(string name)
        {
            Field(Host.Dialogs.Last().Window.DecorView).Text = name;
            Assert.True(Host.Tap("Save As"));
        }

        static void AssertAlert(string title)
        {
            Assert.Contains("[Dialog: " + title, Host.Screen());
            Assert.True(Host.Tap("OK"));
        }

        // Entry name -> bytes, read with the package password.
        static Dictionary<string, byte[]> Entries(string package)
        {
            var entries = new Dictionary<string, byte[]>();
            using (var zip = new ZipInputStream(File.OpenRead(package)) { Password = "_Companion_#V18.0#" })
                for (ZipEntry e; (e = zip.GetNextEntry()) != null;)
                {
                    var ms = new MemoryStream();
                    zip.CopyTo(ms);
                    entries[e.Name] = ms.ToArray();
                }
            return entries;
        }

        static string[] LayoutItems(Dictionary<string, byte[]> entries, string name) =>
            XDocument.Load(new MemoryStream(entries[name + "/layout.xml"])).Descendants("DesignItem").Select(i => (string)i.Element("Name")).ToArray();

        /// <summary>
        /// A save counts once the package exists and every dialog has closed; RunUntil keeps the
        /// main thread running until then.
        /// </summary>
        static bool Saved(string name) => Host.RunUntil(() => File.Exists(Phone.DocumentFile(name + ".plcd")) && Host.Dialogs.Count == 0);

        [Fact]
        public void SaveAsWritesThePackageAndThumbnailRefusesBadNamesAndLeavingAsksToSave()
        {
            NewDesignWith("Red Maple");
            Assert.True(Host.Tap("Save"));
            SaveAs("");
            AssertAlert("No File Name Entered.");
            SaveAs("Back:Yard");
            AssertAlert("Invalid File Name.  The name has an invalid character of: \":\"");
            // Neither bad name wrote a package.
            Assert.Empty(Directory.GetFiles(App.documentDir, "*.plcd"));

            SaveAs("Garden");
            Assert.True(Saved("Garden"));
            var entries = Entries(Phone.DocumentFile("Garden.plcd"));
            Assert.Equal(new[] { "Red Maple" }, LayoutItems(entries, "Garden"));
            Assert.True(BitmapFactory.DecodeByteArray(entries["Garden/Layer1.png"], 0, entries["Garden/Layer1.png"].Length) != null);
            Assert.Contains("Garden/Trees/red_maple.png", entries.Keys);
            // The thumbnail takes the lower-cased design name.
            Assert.True(File.Exists(System.IO.Path.Combine(App.thumbnailDir, "garden.jpg")));

            // Save As an existing name is refused and rewrites nothing.
            DateTime written = File.GetLastWriteTimeUtc(Phone.DocumentFile("Garden.plcd"));
            Assert.True(Host.Tap("Save"));
            Assert.True(Host.Tap("Save As"));
            SaveAs("Garden");
            AssertAlert("Design Name 'Garden' Already Exists");
            Assert.True(Host.Tap("Cancel"));
            Assert.Equal(written, File.GetLastWriteTimeUtc(Phone.DocumentFile("Garden.plcd")));

            // Leaving with a change asks; a save that fails (the documents folder, then the design's folder gone) closes the
            // loading view and stays in the editor, unsaved; Yes then saves it, and the design list shows.
            PlaceTree("Blue Spruce");
            // On the first pass the documents folder is missing and on the second the design's
            // folder is missing. Each time Back and Yes try a save that fails, then the folder is
            // restored and the editor must still be open with no dialog.
            foreach (string dir in new[] { App.documentDir, MainActivity.designView.Model.BaseDirectory })
            {
                Directory.Move(dir, dir + "~");
                Host.Back();
                Assert.True(Host.Tap("Yes"), Host.Screen());
                Directory.Move(dir + "~", dir);
                Assert.True(Host.Dialogs.Count == 0 && MainActivity.designView != null, Host.Screen());
            }
            Host.Back();
            Assert.Contains("[Dialog: Save Changes To: Garden?]", Host.Screen());
            Assert.True(Host.Tap("Yes"));
            Assert.True(Host.RunUntil(() => MainActivity.designList != null));
            // Both trees are saved, in the order they were placed.
            Assert.Equal(new[] { "Red Maple", "Blue Spruce" }, LayoutItems(Entries(Phone.DocumentFile("Garden.plcd")), "Garden"));
        }

        [Fact]
        public void StoppingTheEditorAutoSavesANewDesign()
        {
            NewDesignWith("Red Maple");
            // Going home stops the editor, and the unsaved design is stored as New Design 1.
            Host.Home();
            Assert.Equal(new[] { "Red Maple" }, LayoutItems(Entries(Phone.DocumentFile("New Design 1.plcd")), "New Design 1"));
        }

        [Fact]
        public void SendEmailsTheJpegAndSavesThePngToTheGallery()
        {
            NewDesignWith("Red Maple");
            // The placed tree is the first LayerImageView among children 1 to 3 of the layer
            // container.
            var tree = (LayerImageView)Enumerable.Range(1, 3).Select(i => ((ViewGroup)((ViewGroup)MainActivity.designView.View).GetChildAt(0)).GetChildAt(i)).First(v => v is LayerImageView);
            string designs = System.IO.Path.Combine(Host.Root, "sdcard", "Documents", "Designs");

            Assert.True(Host.Tap("Send"));
            Assert.True(Host.Tap("Email Design"));
            Assert.True(BitmapFactory.DecodeFile(System.IO.Path.Combine(designs, "New Design.jpg")) != null);
            // Each request is cast to a file share, so any other kind of request would throw here.
            Assert.Contains(System.IO.Path.Combine(designs, "New Design.jpg"), Host.Requests.Select(r => ((Xamarin.Essentials.ShareFileRequest)r).File.FullPath));

            Assert.True(Host.Tap("Send"));
            Assert.True(Host.Tap("Save Design to Gallery"));
            string png = System.IO.Path.Combine(designs, "New Design.png");
            Bitmap saved = BitmapFactory.DecodeFile(png);
            // The tree's centre in image coordinates: x takes away the view's horizontal offset,
            // and y is used as it is. The colour there must differ from the corner pixel, which
            // shows the tree was drawn.
            int x = (int)(tree.GetX() - MainActivity.designView.nViewXOffset + tree.Width / 2), y = (int)(tree.GetY() + tree.Height / 2);
            Assert.NotEqual(saved.GetPixel(saved.Width - 1, saved.Height - 1), saved.GetPixel(x, y));
            // A broadcast must carry the PNG's file URI.
            Assert.Contains(Host.Broadcasts, b => b.Data?.ToString() == Android.Net.Uri.FromFile(new Java.IO.File(png)).ToString());
            Assert.Contains("Design Saved To Gallery", Host.Toasts);
        }
    }
}
