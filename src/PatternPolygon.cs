using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace TelnoBex.Droid
{
    // The outline of a pattern being traced, laid over the whole layer view: the points joined by
    // lines, and a green square on the starting point that a tap closes the pattern on.
    public class PatternPolygon : View
    {
        private List<PointF> points = new List<PointF>();
        private float fSquareSize;
        private Paint linePaint;
        private Paint squarePaint;

        public PatternPolygon(Context context, float squareSize)
            : base(context)
        {
            fSquareSize = squareSize;
            linePaint = new Paint(PaintFlags.AntiAlias);
            linePaint.Color = Color.Yellow;
            linePaint.StrokeWidth = 4;
            linePaint.SetStyle(Paint.Style.Stroke);
            squarePaint = new Paint();
            squarePaint.Color = Color.Green;
            squarePaint.SetStyle(Paint.Style.Fill);
        }

        // Replaces the points (CancelLastPoint hands the shortened list back).
        public void AddPoints(List<PointF> newPoints)
        {
            points = new List<PointF>(newPoints);
            Invalidate();
        }

        public bool IsOnStart(float x, float y)
        {
            return points.Count > 0 && Math.Abs(x - points[0].X) <= fSquareSize / 2 && Math.Abs(y - points[0].Y) <= fSquareSize / 2;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            for (int i = 1; i < points.Count; i++)
                canvas.DrawLine(points[i - 1].X, points[i - 1].Y, points[i].X, points[i].Y, linePaint);
            if (points.Count > 0)
                canvas.DrawRect(points[0].X - fSquareSize / 2, points[0].Y - fSquareSize / 2, points[0].X + fSquareSize / 2, points[0].Y + fSquareSize / 2, squarePaint);
        }
    }
}
