// Stand-in for Android's android.graphics.Matrix and Path (SkiaSharp SKMatrix / SKPath underneath).
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix M = SKMatrix.Identity;

        public Matrix() { }

        public bool IsIdentity => M.IsIdentity;

        internal static bool RectStaysRect(SKMatrix m) =>
            m.Persp0 == 0 && m.Persp1 == 0 &&
            ((m.SkewX == 0 && m.SkewY == 0 && m.ScaleX != 0 && m.ScaleY != 0) ||
             (m.ScaleX == 0 && m.ScaleY == 0 && m.SkewX != 0 && m.SkewY != 0));

        // As Skia's setRotate: sine and cosine snapped to zero, so 90 degree turns stay exact.
        static SKMatrix Rotation(float degrees, float px, float py)
        {
            double rad = degrees * Math.PI / 180.0;
            float s = (float)Math.Sin(rad), c = (float)Math.Cos(rad);
            if (Math.Abs(s) <= 1f / 4096) s = 0;
            if (Math.Abs(c) <= 1f / 4096) c = 0;
            return new SKMatrix(c, -s, s * py + (1 - c) * px, s, c, -s * px + (1 - c) * py, 0, 0, 1);
        }

        public void SetScale(float sx, float sy) { M = SKMatrix.CreateScale(sx, sy); }
        public void SetTranslate(float dx, float dy) { M = SKMatrix.CreateTranslation(dx, dy); }

        bool Post(SKMatrix other) { M = SKMatrix.Concat(other, M); return true; }

        public bool PostRotate(float degrees) => Post(Rotation(degrees, 0, 0));
        public bool PostTranslate(float dx, float dy) => Post(SKMatrix.CreateTranslation(dx, dy));
    }

    public class Path : Java.Lang.Object
    {
        internal readonly SKPath P = new SKPath();

        public void MoveTo(float x, float y) => P.MoveTo(x, y);
        public void LineTo(float x, float y) => P.LineTo(x, y);
        public void Close() => P.Close();
    }
}
