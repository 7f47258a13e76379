using System;
using Android.Graphics;
using MonoCross.Droid;
using ProPresenter;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        // Bitmap helpers of the editor. Each returns a new bitmap (or null when it cannot), so the
        // callers may recycle the source. bOpaque asks for an Rgb565 bitmap (no alpha, as the
        // backdrop); otherwise Argb8888 keeps the transparency of the objects.
        public static class GraphicsUtility
        {
            static Bitmap.Config ConfigOf(bool bOpaque)
            {
                return bOpaque ? Bitmap.Config.Rgb565 : Bitmap.Config.Argb8888;
            }

            // Draws src through m into a new w x h bitmap.
            static Bitmap DrawInto(Bitmap src, int w, int h, Matrix m, bool bOpaque, bool bFilter = true)
            {
                if (src == null || src.IsRecycled || w < 1 || h < 1) return null;
                Bitmap dst = Bitmap.CreateBitmap(w, h, ConfigOf(bOpaque));
                new Canvas(dst).DrawBitmap(src, m, bFilter ? new Paint(PaintFlags.AntiAlias | PaintFlags.FilterBitmap) : new Paint());
                return dst;
            }

            // The file decoded (sampled down near w x h) and then scaled to exactly w x h; 0,0 keeps
            // the file's size.
            public static Bitmap GetBitmapFromFile(string path, int w, int h, bool bOpaque)
            {
                try
                {
                    Bitmap b = LoadAndResizeBitmap(path, w, h, bOpaque);
                    if (b == null || w < 1 || h < 1 || (b.Width == w && b.Height == h)) return b;
                    Bitmap s = ScaleBitmapXY(b, w, h, bOpaque, 1);
                    b.Recycle();
                    return s;
                }
                catch { return null; }
            }

            public static Bitmap CreateBlankBitmap(int w, int h, Color color, bool bOpaque)
            {
                Bitmap b = Bitmap.CreateBitmap(w, h, ConfigOf(bOpaque));
                new Canvas(b).DrawColor(color);
                return b;
            }

            // Decodes with the largest power-of-two InSampleSize that keeps both sides at least
            // reqW x reqH (4000x3000 for 1728x972 gives 2, so 2000x1500).
            public static Bitmap LoadAndResizeBitmap(string path, int reqW, int reqH, bool bOpaque)
            {
                if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path)) return null;
                BitmapFactory.Options options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;
                BitmapFactory.DecodeFile(path, options);
                int nSample = 1;
                if (reqW > 0 && reqH > 0)
                    while (options.OutWidth / (nSample * 2) >= reqW && options.OutHeight / (nSample * 2) >= reqH)
                        nSample *= 2;
                options.InJustDecodeBounds = false;
                options.InSampleSize = nSample;
                options.InPreferredConfig = ConfigOf(bOpaque);
                return BitmapFactory.DecodeFile(path, options);
            }

            // Scaled to exactly w x h, then turned upright for the EXIF orientation: 3 by 180, 6 by
            // 90 and 8 by 270 degrees (the last two give an h x w bitmap); 1 or others stay as is.
            // RoateBackground passes degrees: 180, 90 and 270 turn the same way.
            public static Bitmap ScaleBitmapXY(Bitmap bitmap, int w, int h, bool bOpaque, int exifOrientation)
            {
                if (bitmap == null || bitmap.Width < 1 || bitmap.Height < 1) return null;
                Matrix m = new Matrix();
                m.SetScale((float)w / bitmap.Width, (float)h / bitmap.Height);
                switch (exifOrientation)
                {
                    case 3: case 180:
                        m.PostRotate(180);
                        m.PostTranslate(w, h);
                        return DrawInto(bitmap, w, h, m, bOpaque);
                    case 6: case 90:
                        m.PostRotate(90);
                        m.PostTranslate(h, 0);
                        return DrawInto(bitmap, h, w, m, bOpaque);
                    case 8: case 270:
                        m.PostRotate(270);
                        m.PostTranslate(0, w);
                        return DrawInto(bitmap, h, w, m, bOpaque);
                    default:
                        return DrawInto(bitmap, w, h, m, bOpaque);
                }
            }

            // The longer side becomes size, the other keeps the aspect.
            public static Bitmap ScaleBitmapWithAspect(Bitmap bitmap, float size, bool bOpaque)
            {
                if (bitmap == null || bitmap.Width < 1 || bitmap.Height < 1) return null;
                float f = size / Math.Max(bitmap.Width, bitmap.Height);
                return ScaleBitmapXY(bitmap, Math.Max(1, (int)Math.Round(bitmap.Width * f)), Math.Max(1, (int)Math.Round(bitmap.Height * f)), bOpaque, 1);
            }

            // A left-right mirror at w x h. The callers' flag (reset / flip) needs no other
            // picture: mirroring a mirrored bitmap gives the original back.
            public static Bitmap MirrorImage(Bitmap bitmap, int w, int h, bool bFlag)
            {
                if (bitmap == null || bitmap.Width < 1 || bitmap.Height < 1) return null;
                Matrix m = new Matrix();
                m.SetScale(-(float)w / bitmap.Width, (float)h / bitmap.Height);
                m.PostTranslate(w, 0);
                return DrawInto(bitmap, w, h, m, false);
            }

            // The smallest part holding every pixel that is not fully transparent; null when none.
            public static Bitmap TrimImage(Bitmap bitmap, bool bOpaque)
            {
                if (bitmap == null || bitmap.Width < 1 || bitmap.Height < 1) return null;
                int w = bitmap.Width, h = bitmap.Height;
                int[] pixels = new int[w * h];
                bitmap.GetPixels(pixels, 0, w, 0, 0, w, h);
                int left = w, top = h, right = -1, bottom = -1;
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        if (((pixels[y * w + x] >> 24) & 0xff) != 0)
                        {
                            if (x < left) left = x;
                            if (x > right) right = x;
                            if (y < top) top = y;
                            if (y > bottom) bottom = y;
                        }
                if (right < 0) return null;
                Matrix m = new Matrix();
                m.SetTranslate(-left, -top);
                return DrawInto(bitmap, right - left + 1, bottom - top + 1, m, bOpaque);
            }

            // Turned by degrees (clockwise) about its centre into a bitmap grown to hold all of it:
            // 100x50 by 90 gives 50x100, by 45 about 106x106.
            public static Bitmap RotateImage(Bitmap bitmap, int degrees, bool bOpaque, bool bFilter)
            {
                if (bitmap == null || bitmap.Width < 1 || bitmap.Height < 1) return null;
                double rad = degrees * Math.PI / 180.0;
                double cos = Math.Abs(Math.Cos(rad)), sin = Math.Abs(Math.Sin(rad));
                int w = (int)Math.Ceiling(bitmap.Width * cos + bitmap.Height * sin - 0.001);
                int h = (int)Math.Ceiling(bitmap.Width * sin + bitmap.Height * cos - 0.001);
                Matrix m = new Matrix();
                m.SetTranslate(-bitmap.Width / 2f, -bitmap.Height / 2f);
                m.PostRotate(degrees);
                m.PostTranslate(w / 2f, h / 2f);
                return DrawInto(bitmap, w, h, m, bOpaque, bFilter);
            }

            // Characters a design name may not hold, as it names a file and a folder.
            public static char[] GetInvalidFileNameCharacters()
            {
                return new char[] { '"', '*', '/', ':', '<', '>', '?', '\\', '|', '\0' };
            }
        }
    }
}
