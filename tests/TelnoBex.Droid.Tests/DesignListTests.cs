using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using ProPresenter;
using Xunit;
using static TelnoBex.Droid.InteractiveDesignActivity;

namespace TelnoBex.Droid.Tests
{
    public class DesignListTests
    {
        static ViewGroup Layers => (ViewGroup)((ViewGroup)MainActivity.designView.View).GetChildAt(0);

        // Each object's name, place and size (to 4 px: saved in image pixels), angle and flip.
        static string[] Objects() => Enumerable.Range(1, Layers.ChildCount - 1).Select(i => Layers.GetChildAt(i)).OfType<LayerImageView>()
            .Where(v => v != MainActivity.designView.handleView)
            .Select(v => $"{v.dItem.Name} {R(v.GetX() - MainActivity.designView.nViewXOffset)},{R(v.GetY())} {R(v.Width)}x{R(v.Height)} r{v.Rotation} f{v.dItem.Var1}").ToArray();

        static int R(float px) => (int)Math.Round(px / 4) * 4;

        // The background picked: yellow on the left, blue on the right.
        static void AssertBackground()
        {
            Bitmap bg = ((BitmapDrawable)((ImageView)Layers.GetChildAt(0)).Drawable).Bitmap;
            Color left = new Color(bg.GetPixel(bg.Width / 4, bg.Height / 2)), right = new Color(bg.GetPixel(bg.Width * 3 / 4, bg.Height / 2));
            Assert.True(left.R > 200 && left.B < 60 && right.R < 60 && right.B > 200, left + " " + right);
        }

        static void ToolRow(int row)
        {
            var list = (ListView)Host.Popups.Last(p => p.ContentView is ListView).ContentView;
            Assert.True(ViewTree.Click(list.GetChildAt(row)));
            Host.RunUntilIdle();
        }

        static EditText Field(View v) => v is EditText e ? e
            : v is ViewGroup g ? Enumerable.Range(0, g.ChildCount).Select(i => Field(g.GetChildAt(i))).FirstOrDefault(f => f != null) : null;

        [Fact]
        public void ASavedDesignIsListedWithItsThumbnailAndOpensWithItsBackgroundAndObjects()
        {
            Phone.Start();
            Phone.TapHomeButton(1);
            Assert.True(Host.Tap("Choose Photo from Gallery"));
            string picked = System.IO.Path.Combine(Host.Root, "sdcard", "DCIM", "yard.png");
            Bitmap photo = Bitmap.CreateBitmap(400, 300, Bitmap.Config.Argb8888);
            new Canvas(photo).DrawColor(Color.Blue);
            new Canvas(photo).DrawRect(0, 0, 200, 300, new Paint { Color = Color.Yellow });
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(picked));
            using (var fs = File.Create(picked)) photo.Compress(Bitmap.CompressFormat.Png, 100, fs);
            Assert.True(Host.Deliver(5678, Result.Ok, new Intent { Data = Host.AddToGallery(picked) }));
            while (Host.Dialogs.Count > 0 && Host.Tap("OK")) { }

            // Two trees, the second flipped and turned a quarter by the rotation slider.
            Assert.True(Host.Tap("Gallery"));
            Assert.True(Host.Tap("Trees"));
            Assert.True(Host.Tap("Red Maple"));
            Assert.True(Host.Tap("Blue Spruce"));
            Host.Back();
            Assert.True(Host.Tap("Tools"));
            ToolRow(6);
            ToolRow(7);
            var seek = (SeekBar)Host.Popups.Last(p => p.ContentView is SeekBar).ContentView;
            seek.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, seek.Width / 4f, 5, 0));
            seek.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, seek.Width / 4f, 5, 0));
            Host.RunUntilIdle();
            while (Host.Dialogs.Count > 0 && Host.Tap("OK")) { }
            string[] placed = Objects();
            Assert.Contains(placed, p => p.EndsWith(" r90 f1"));

            Assert.True(Host.Tap("Save"));
            Field(Host.Dialogs.Last().Window.DecorView).Text = "Yard";
            Assert.True(Host.Tap("Save As"));
            Assert.True(Host.RunUntil(() => File.Exists(Phone.DocumentFile("Yard.plcd")) && Host.Dialogs.Count == 0));
            Assert.True(Host.Tap("Designs"));
            Assert.True(Host.Tap("Home"));

            Phone.TapHomeButton(2);
            var row = (ViewGroup)ViewTree.FindByText(Phone.Decor, "Yard").Parent;
            Bitmap thumb = ((BitmapDrawable)row.FindViewById<ImageView>(Resource.Id.designthumb).Drawable).Bitmap;
            Assert.Equal(BitmapFactory.DecodeFile(System.IO.Path.Combine(App.thumbnailDir, "yard.jpg")).Width, thumb.Width);
            Assert.True(Host.Tap("Yard"));
            Assert.Equal("Yard", MainActivity.designView.Model.Title);
            Assert.Equal(placed, Objects());
            AssertBackground();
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
