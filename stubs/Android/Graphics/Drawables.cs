// Stand-in for Android's android.graphics.drawable (Drawable, ColorDrawable, BitmapDrawable) and the loading of app drawables.
using System;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        readonly Rect bounds = new Rect();

        public Rect Bounds { get => bounds; set => SetBounds(value.Left, value.Top, value.Right, value.Bottom); }
        public void SetBounds(int left, int top, int right, int bottom) => bounds.Set(left, top, right, bottom);

        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
        public virtual int Alpha { get; set; } = 255;

        public abstract void Draw(Canvas canvas);
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        Color baseColor, useColor;

        public Color Color { get => useColor; set => baseColor = useColor = value; }

        // The drawable's alpha scales the set colour's own alpha, as on Android.
        public override int Alpha
        {
            get => useColor.A;
            set => useColor = new Color(baseColor.R, baseColor.G, baseColor.B, baseColor.A * (value + (value >> 7)) >> 8);
        }

        public override void Draw(Canvas canvas)
        {
            if (Color.A == 0) return;
            using (var paint = new Paint { Color = Color })
                canvas.DrawRect(Bounds, paint);
        }
    }

    public class BitmapDrawable : Drawable
    {
        readonly Paint paint = new Paint();

        /// <summary>
        /// The resources argument is ignored, so the intrinsic size is the bitmap's own pixel size,
        /// whereas Android scales it from the bitmap's density to the resources' display density.
        /// </summary>
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
        public override int Alpha { get => paint.Alpha; set => paint.Alpha = value; }

        public override void Draw(Canvas canvas)
        {
            if (Bitmap == null || Bounds.IsEmpty) return;
            canvas.DrawBitmap(Bitmap, null, Bounds, paint);
        }
    }
}

namespace AndroidStandIn
{
    internal static class DrawableLoader
    {
        // The PNG of a drawable (or mipmap) id in the app's Resources/drawable folder, null when there is none.
        internal static string PathOf(int resId)
        {
            foreach (var kind in new[] { "Drawable", "Mipmap" })
            {
                string name = NameOf(kind, resId);
                if (name == null) continue;
                foreach (var file in new[] { name + ".png", name + ".9.png", name + ".jpg" })
                {
                    string path = System.IO.Path.Combine(AppResources.Dir, kind.ToLowerInvariant(), file);
                    if (File.Exists(path)) return path;
                }
            }
            return null;
        }

        static string NameOf(string kind, int id)
        {
            try { return AppResources.NameOf(kind, id); }
            catch (Exception) { return null; }
        }

        // A drawable resource: its PNG scaled from mdpi to the screen density, a colour resource as a ColorDrawable,
        // else a 1x1 transparent bitmap.
        internal static Drawable Load(int resId)
        {
            Bitmap bitmap = BitmapFactory.DecodeResource(null, resId);
            if (bitmap != null) return new BitmapDrawable(null, bitmap);
            if (NameOf("Color", resId) != null)
            {
                try { return new ColorDrawable(new Color(AppResources.ColorOf(resId))); }
                catch (Exception) { }
            }
            return new BitmapDrawable(null, Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888));
        }
    }
}
