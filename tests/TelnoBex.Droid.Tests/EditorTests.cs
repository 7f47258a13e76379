using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidStandIn;
using ProPresenter;
using Xunit;
using LayerImageView = TelnoBex.Droid.InteractiveDesignActivity.LayerImageView;

namespace TelnoBex.Droid.Tests
{
    // The editor as a new project opens it: background (J8), object editing (J11), zoom and pan (J14), before image (J15).
    public class EditorTests
    {
        static InteractiveDesignActivity Editor => MainActivity.designView;
        static ViewGroup Layer => (ViewGroup)((ViewGroup)Editor.View).GetChildAt(0);
        static ImageView Background => (ImageView)Layer.GetChildAt(0);
        static Bitmap Shown(ImageView v) => ((BitmapDrawable)v.Drawable).Bitmap;
        static LayerImageView[] Objects => Enumerable.Range(1, Layer.ChildCount - 1).Select(Layer.GetChildAt)
            .OfType<LayerImageView>().Where(v => v != Editor.handleView).ToArray();

        // A new design, the background dialog cancelled and the new-project tip closed.
        static InteractiveDesignActivity NewDesign()
        {
            Phone.Start();
            Phone.TapHomeButton(1);
            Assert.True(Host.Tap("Cancel"));
            Assert.True(Host.Tap("OK"));
            return Editor;
        }

        // A 400x300 JPEG, top half yellow, bottom half blue, with EXIF orientation 6 (to be shown turned a quarter clockwise):
        // Compress writes no EXIF, so an APP1 segment holding the one Orientation tag goes in after the start marker.
        static void WriteSidewaysPhoto(string path)
        {
            Bitmap b = Bitmap.CreateBitmap(400, 300, Bitmap.Config.Argb8888);
            var c = new Canvas(b);
            c.DrawColor(Color.Blue);
            c.DrawRect(0, 0, 400, 150, new Paint { Color = Color.Yellow });
            var jpeg = new MemoryStream();
            b.Compress(Bitmap.CompressFormat.Jpeg, 90, jpeg);
            byte[] app1 = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, 6, 0, 0, 0, 0, 0, 0 };
            byte[] d = jpeg.ToArray();
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllBytes(path, d.Take(2).Concat(app1).Concat(d.Skip(2)).ToArray());
        }

        static bool Yellow(Bitmap b, int x, int y) => new Color(b.GetPixel(x, y)).R > 200;

        // Upright: portrait at the view's height, the stored top (yellow) now on the right.
        static void AssertUprightBackground(int viewHeight)
        {
            Bitmap shown = Shown(Background);
            Assert.True(shown.Height > shown.Width, shown.Width + "x" + shown.Height);
            Assert.Equal(viewHeight, Background.LayoutParameters.Height);
            Assert.True(Background.LayoutParameters.Width < viewHeight);
            Assert.True(Yellow(shown, shown.Width * 3 / 4, shown.Height / 2));
            Assert.False(Yellow(shown, shown.Width / 4, shown.Height / 2));
        }

        [Fact]
        public void CameraAndGalleryPhotosBecomeTheUprightBackgroundAndRotateTurnsIt()
        {
            Phone.Start();
            Phone.TapHomeButton(1);
            Assert.True(Host.Tap("Take a Photo"), Host.Screen());
            Assert.True(Host.RunUntil(() => Host.Intents.Any(i => i.requestCode == 1234)));
            Intent camera = Host.Intents.Last(i => i.requestCode == 1234).intent;
            Assert.Equal(MediaStore.ActionImageCapture, camera.Action);
            string photo = App._Camerafile.AbsolutePath;
            Assert.EndsWith(photo, camera.GetParcelableExtra(MediaStore.ExtraOutput).ToString());
            int viewHeight = Background.Height;
            WriteSidewaysPhoto(photo);
            Assert.True(Host.Deliver(1234, Result.Ok, null));
            AssertUprightBackground(viewHeight);
            Assert.True(Host.Tap("OK"));

            // Rotate turns it a quarter clockwise: landscape again at the same height, the yellow at the bottom.
            Assert.True(Host.Tap("Rotate"));
            Bitmap turned = Shown(Background);
            Assert.True(turned.Width > turned.Height, turned.Width + "x" + turned.Height);
            Assert.Equal(viewHeight, Background.LayoutParameters.Height);
            Assert.True(Yellow(turned, turned.Width / 2, turned.Height * 3 / 4));
            Assert.False(Yellow(turned, turned.Width / 2, turned.Height / 4));

            // A gallery pick with the same EXIF orientation is set upright the same way.
            Assert.True(Host.Tap("Photo"));
            Assert.True(Host.Tap("Choose Photo from Gallery"), Host.Screen());
            Assert.Equal(5678, Host.Intents.Last().requestCode);
            string picked = System.IO.Path.Combine(Host.Root, "sdcard", "DCIM", "picked.jpg");
            WriteSidewaysPhoto(picked);
            Assert.True(Host.Deliver(5678, Result.Ok, new Intent { Data = Host.AddToGallery(picked) }));
            AssertUprightBackground(viewHeight);
        }

        static long clock = 100000;

        // A touch on the editor's canvas (its scroll view), in canvas coordinates.
        static void Touch(MotionEventActions action, float x, float y, View on = null)
        {
            (on ?? Editor.View).DispatchTouchEvent(MotionEvent.Obtain(clock, clock, action, x, y, MetaKeyStates.None));
            Host.RunUntilIdle();
        }

        static void TapAt(float x, float y, View on = null)
        {
            clock += 1000;
            Touch(MotionEventActions.Down, x, y, on);
            clock += 40;
            Touch(MotionEventActions.Up, x, y, on);
        }

        static void Drag(float x, float y, float dx, float dy)
        {
            clock += 1000;
            Touch(MotionEventActions.Down, x, y);
            for (int i = 1; i <= 4; i++)
            {
                clock += 100;
                Touch(MotionEventActions.Move, x + dx * i / 4, y + dy * i / 4);
            }
            Touch(MotionEventActions.Up, x + dx, y + dy);
        }

        // A row of the tools popup (they are pictures): 0 forward, 1 backward, 2 duplicate, 4 delete, 5 info, 6 flip, 7 rotate.
        static void Tool(int row)
        {
            var list = (ListView)Host.Popups.Last(p => p.ContentView is ListView).ContentView;
            Assert.True(ViewTree.Click(list.GetChildAt(row)));
            Host.RunUntilIdle();
        }

        static void AssertFrame(View v, float x, float y, int w, int h)
        {
            Assert.Equal((x, y), (v.GetX(), v.GetY()));
            Assert.Equal((w, h), (v.LayoutParameters.Width, v.LayoutParameters.Height));
        }

        [Fact]
        public void TouchesSelectMoveResizeAndDuplicateAndTheToolsChangeTheLayers()
        {
            var ida = NewDesign();
            Assert.True(Host.Tap("Gallery"));
            Assert.True(Host.Tap("Trees"));
            Assert.True(Host.Tap("Red Maple"));
            Host.Back();
            LayerImageView a = Objects.Single();
            AssertFrame(a, 627, 72, 200, 200);

            // A tap on the empty canvas drops the selection, a tap on the object selects it (the handle round it).
            TapAt(1400, 700);
            Assert.Null(ida.selectedView);
            TapAt(727, 172);
            Assert.Same(a, ida.selectedView);
            AssertFrame(ida.handleView, 547, -8, 360, 360);

            // A double tap duplicates it 20 px down and right; the copy is dragged away, then sized by the handle's corner.
            TapAt(727, 172);
            TapAt(727, 172);
            LayerImageView b = ida.selectedView;
            Assert.Equal(new[] { a, b }, Objects);
            AssertFrame(b, 647, 92, 200, 200);
            Drag(747, 192, 400, 300);
            AssertFrame(b, 1047, 392, 200, 200);
            Drag(1307, 652, 100, 50);
            AssertFrame(b, 1047, 392, 300, 250);

            // Tools: duplicate, the copy put over a only; backward goes behind a (smart ordering), forward in front.
            Assert.True(Host.Tap("Tools"));
            Tool(2);
            LayerImageView c = ida.selectedView;
            Assert.Equal(new[] { a, b, c }, Objects);
            Drag(1217, 537, -400, -300);
            AssertFrame(c, 667, 112, 300, 250);
            Tool(1);
            Assert.Equal(new[] { c, a, b }, Objects);
            Tool(0);
            Assert.Equal(new[] { a, c, b }, Objects);

            // Flip mirrors it; rotate shows the slider, a quarter of the way along turns it 90 degrees.
            Bitmap unflipped = Shown(c);
            Tool(6);
            Assert.Equal(1, c.dItem.Var1);
            Assert.NotSame(unflipped, Shown(c));
            Tool(7);
            var seek = Host.Popups.Select(p => p.ContentView).OfType<SeekBar>().Single();
            TapAt(seek.Width / 4, 10, seek);
            Assert.Equal((90f, 90f), (c.Rotation, c.dItem.Angle));
            Assert.True(Host.Tap("OK"));

            // Info on a, then delete it (confirmed).
            TapAt(1400, 100);
            TapAt(640, 85);
            Assert.Same(a, ida.selectedView);
            Assert.True(Host.Tap("Tools"));
            Tool(5);
            Assert.Contains("[Dialog: Object Information: Red Maple]", Host.Screen());
            Assert.Contains("Acer rubrum", Host.Screen());
            Host.Back();
            Tool(4);
            Assert.True(Host.Tap("Yes"), Host.Screen());
            Assert.Equal(new[] { c, b }, Objects);

            // The layers' items, in order, flipped and turned.
            Assert.Equal(new[] { (1f, 90f), (0f, 0f) }, Objects.Select(v => (v.dItem.Var1, v.dItem.Angle)));

            // After a drag right or down, a double tap still duplicates.
            TapAt(1197, 517);
            Drag(1197, 517, 100, 50);
            TapAt(1297, 567);
            TapAt(1297, 567);
            Assert.Equal(3, Objects.Length);
        }

        static MotionEvent TwoFingers(MotionEventActions action, float x0, float x1, float y)
        {
            var ids = new[] { new MotionEvent.PointerProperties { Id = 0 }, new MotionEvent.PointerProperties { Id = 1 } };
            var at = new[] { new MotionEvent.PointerCoords { X = x0, Y = y }, new MotionEvent.PointerCoords { X = x1, Y = y } };
            return MotionEvent.Obtain(clock, clock, action, 2, ids, at, MetaKeyStates.None, 0, 1, 1, 0, 0, InputSourceType.Touchscreen, 0);
        }

        [Fact]
        public void ZoomStepsThroughItsLevelsAPinchZoomsAndADragPansWhenZoomed()
        {
            var ida = NewDesign();
            View canvas = ida.View;

            // At 100 % a drag does not pan.
            Drag(1000, 500, -200, 100);
            Assert.Equal((0, 0), (canvas.ScrollX, canvas.ScrollY));

            foreach (int percent in new[] { 150, 200, 250, 100 })
            {
                Assert.True(Host.Tap("Zoom"));
                Assert.Equal("Zoomed to " + percent + " Percent", Host.Toasts.Last());
                Assert.Equal(percent / 100f, Layer.ScaleX);
            }

            // Two fingers spread from 200 to 400 px apart over the empty canvas: one step up, no toast.
            int toasts = Host.Toasts.Count;
            clock += 1000;
            Touch(MotionEventActions.Down, 860, 500);
            canvas.DispatchTouchEvent(TwoFingers(MotionEventActions.Pointer2Down, 860, 1060, 500));
            for (int spread = 50; spread <= 200; spread += 50)
            {
                clock += 50;
                canvas.DispatchTouchEvent(TwoFingers(MotionEventActions.Move, 860 - spread / 2, 1060 + spread / 2, 500));
            }
            canvas.DispatchTouchEvent(TwoFingers(MotionEventActions.Pointer2Up, 760, 1160, 500));
            Touch(MotionEventActions.Up, 760, 500);
            Assert.Equal(1.5f, Layer.ScaleX);
            Assert.Equal(toasts, Host.Toasts.Count);
            Assert.False(((InteractiveDesignActivity.HVScrollView)canvas).bScaling);

            // Zoomed, a drag left and down moves the view right and up over the canvas by as much.
            int x = canvas.ScrollX, y = canvas.ScrollY;
            Drag(1000, 500, -200, 100);
            Assert.Equal((x + 200, y - 100), (canvas.ScrollX, canvas.ScrollY));
        }

        [Fact]
        public void BeforeMakesABeforeImageObjectOfTheDesign()
        {
            var ida = NewDesign();
            Assert.True(Host.Tap("Before"));
            DesignItem item = ida.Model.Items.Single();
            Assert.Equal("Before Image", item.Common);
            string png = System.IO.Path.Combine(ida.Model.BaseDirectory, "Misc", "Before Image.png");
            Assert.Equal(png, System.IO.Path.Combine(item.ImageDirectory, item.ImageFileName));
            Bitmap icon = BitmapFactory.DecodeFile(png);
            Assert.Equal(Background.Width / 4, icon.Width);
            AssertFrame(Objects.Single(), ida.nViewXOffset, 0, icon.Width, icon.Height);
        }
    }
}
