// Stand-in for Android's android.graphics.Rect, RectF, Point and PointF.
namespace Android.Graphics
{
    /// <summary>
    /// Equals is not overridden, so Rects compare by reference, whereas Android's Rect.equals,
    /// which the .NET binding's Equals calls, compares the four edges; RectF, Point and PointF are
    /// the same.
    /// </summary>
    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public int CenterX() => (Left + Right) >> 1;
        public int CenterY() => (Top + Bottom) >> 1;
        public bool IsEmpty => Left >= Right || Top >= Bottom;

        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public bool Contains(int left, int top, int right, int bottom) =>
            Left < Right && Top < Bottom && Left <= left && Top <= top && Right >= right && Bottom >= bottom;
        public bool Intersects(int left, int top, int right, int bottom) =>
            Left < right && left < Right && Top < bottom && top < Bottom;

        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom) { Set(left, top, right, bottom); }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public void Set(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public bool Intersects(float left, float top, float right, float bottom) =>
            Left < right && left < Right && Top < bottom && top < Bottom;

        public bool Intersect(RectF r)
        {
            if (!Intersects(r.Left, r.Top, r.Right, r.Bottom)) return false;
            if (Left < r.Left) Left = r.Left;
            if (Top < r.Top) Top = r.Top;
            if (Right > r.Right) Right = r.Right;
            if (Bottom > r.Bottom) Bottom = r.Bottom;
            return true;
        }

        public override string ToString() => $"RectF({Left}, {Top}, {Right}, {Bottom})";
    }

    public class Point : Java.Lang.Object
    {
        public Point(int x, int y) { X = x; Y = y; }
        public int X { get; set; }
        public int Y { get; set; }
        public override string ToString() => $"Point({X}, {Y})";
    }

    public class PointF : Java.Lang.Object
    {
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
        public override string ToString() => $"PointF({X}, {Y})";
    }
}
