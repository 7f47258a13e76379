/*
 * Drives the saved-designs list on the simulated phone. One test saves a design with two objects
 * as Yard, leaves the editor and reopens it from the list. The other puts a file that is not a zip
 * among the documents and checks that opening it gives the corrupt-design toast and leaves the
 * list open. Placed objects are read through GalleryLibraryTests.Objects.
 */
using System.IO;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using Xunit;

namespace TelnoBex.Droid.Tests
{
    public class DesignListTests
    {
        /// <summary>
        /// Depth-first search for the first EditText in a view tree, the view itself included; null
        /// when there is none.
        /// </summary>
        static EditText Field(View v) => v is EditText e ? e
            : v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).Select(i => Field(g.GetChildAt(i))).FirstOrDefault(f => f != null) : null;

        [Fact]
        public void ASavedDesignIsListedAndOpensWithItsObjects()
        {
            var ed = GalleryLibraryTests.NewDesign();
            Assert.True(Host.Tap("Gallery"));
            Assert.True(Host.Tap("Trees"));
            Assert.True(Host.Tap("Red Maple"));
            Assert.True(Host.Tap("Shrubs"));
            Assert.True(Host.Tap("Hydrangea"));
            Host.Back();
            // A placed object whose picture is lost opens without a layer, not with the one before it.
            File.Delete(Path.Combine(ed.Model.BaseDirectory, "Shrubs", "hydrangea.png"));
            Assert.True(Host.Tap("Save"));
            Field(Host.Dialogs.Last().Window.DecorView).Text = "Yard";
            Assert.True(Host.Tap("Save As"));
            // Saving goes on in the background, so the test runs until the file is written and
            // every dialog has closed.
            Assert.True(Host.RunUntil(() => File.Exists(Phone.DocumentFile("Yard.plcd")) && Host.Dialogs.Count == 0));
            Assert.True(Host.Tap("Designs"));
            Assert.True(Host.Tap("Home"));
            // Home closed the editor, so the design that opens next can only come from the list.
            Assert.Null(MainActivity.designView);

            Phone.TapHomeButton(2);
            Assert.True(Host.Tap("Yard"));
            Assert.Equal("Yard", MainActivity.designView.Model.Title);
            Assert.Equal(new[] { "Red Maple" }, GalleryLibraryTests.Objects(MainActivity.designView).Select(v => v.dItem.Common));
        }

        [Fact]
        public void ABrokenDesignGivesTheCorruptToastAndTheListStays()
        {
            Phone.Start();
            File.WriteAllText(Phone.DocumentFile("Broken.plcd"), "not a zip");
            Assert.True(Host.Tap("Home"));
            Assert.True(Host.Tap("Designs"));
            Assert.True(Host.Tap("Broken"));
            Assert.Contains("Couldn't open design, it may be corrupt. Please try another design", Host.Toasts);
            Assert.Null(MainActivity.designView);
            Assert.NotNull(MainActivity.designList);
        }
    }
}
