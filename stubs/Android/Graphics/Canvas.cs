// Stand-in for Android's android.graphics.Canvas, drawing into a Bitmap through a SkiaSharp SKCanvas.
using SkiaSharp;

namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        internal static readonly SKSamplingOptions Filtered = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None);
        internal static readonly SKSamplingOptions Nearest = new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);

        readonly Bitmap bitmap;
        readonly SKCanvas c;

        public Canvas(Bitmap bitmap)
        {
            if (!bitmap.IsMutable) throw AndroidStandIn.JavaErrors.IllegalState("Immutable bitmap passed to Canvas constructor");
            this.bitmap = bitmap;
            c = new SKCanvas(bitmap.Sk);
        }

        public int Save() => c.Save();

        public void Restore()
        {
            if (c.SaveCount <= 1) throw AndroidStandIn.JavaErrors.IllegalState("Underflow in restore - more restores than saves");
            c.Restore();
        }

        public void Translate(float dx, float dy) => c.Translate(dx, dy);
        public void Rotate(float degrees) => c.RotateDegrees(degrees);
        public void Scale(float sx, float sy) => c.Scale(sx, sy);
        public void Concat(Matrix matrix) { if (matrix != null) { var m = matrix.M; c.Concat(in m); } }

        bool Clip(SKRect r)
        {
            c.ClipRect(r);
            return !c.DeviceClipBounds.IsEmpty;
        }

        public bool ClipRect(float left, float top, float right, float bottom) => Clip(new SKRect(left, top, right, bottom));

        public void DrawColor(Color color) => c.DrawColor(new SKColor(unchecked((uint)(int)color)), SKBlendMode.SrcOver);

        void With(Paint paint, System.Action<SKPaint> draw)
        {
            using (var p = paint.ToSk())
            {
                draw(p);
                p.Shader?.Dispose();
            }
        }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => With(paint, p => c.DrawRect(new SKRect(left, top, right, bottom), p));
        public void DrawRect(Rect r, Paint paint) => DrawRect(r.Left, r.Top, r.Right, r.Bottom, paint);
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => With(paint, p => c.DrawLine(startX, startY, stopX, stopY, p));
        public void DrawCircle(float cx, float cy, float radius, Paint paint) => With(paint, p => c.DrawCircle(cx, cy, radius, p));
        public void DrawPath(Path path, Paint paint) => With(paint, p => c.DrawPath(path.P, p));

        void Image(Bitmap b, SKRect src, SKRect dst, Paint paint)
        {
            using (var image = SKImage.FromPixels(b.Sk.PeekPixels()))
            using (var p = paint?.ToSk())
            {
                c.DrawImage(image, src, dst, paint == null ? Filtered : paint.Sampling, p);
                p?.Shader?.Dispose();
            }
        }

        static SKRect Whole(Bitmap b, Rect src) => src == null ? new SKRect(0, 0, b.Width, b.Height) : new SKRect(src.Left, src.Top, src.Right, src.Bottom);

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) =>
            Image(bitmap, Whole(bitmap, null), SKRect.Create(left, top, bitmap.Width, bitmap.Height), paint);

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) =>
            Image(bitmap, Whole(bitmap, src), new SKRect(dst.Left, dst.Top, dst.Right, dst.Bottom), paint);

        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
        {
            int save = c.Save();
            Concat(matrix);
            DrawBitmap(bitmap, 0, 0, paint);
            c.RestoreToCount(save);
        }
    }
}
