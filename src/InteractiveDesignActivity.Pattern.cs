using System;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using MonoCross.Droid;
using ProPresenter;
using PointF = Android.Graphics.PointF;
using Path = Android.Graphics.Path;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        #region Pattern tracing

        bool bPatternClosing = false;

        // Touches on the layer view in pattern mode (after "Use As Pattern"): a tap adds a point
        // (a straight line from the last one), a drag adds a point every few pixels (a curved
        // line), and a tap on the green starting square with 3 or more points fills the traced
        // area with the selected object's picture as a new pattern layer.
        bool PatternTouch(LayerRelativeView lrv, MotionEvent e)
        {
            if (selectedView == null || e.PointerCount > 1 || ((HVScrollView)View).bScaling)
                return true;

            float x = e.GetX();
            float y = e.GetY();
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    bPatternClosing = PatternPoints != null && PatternPoints.Count > 2 && patternPolygon.IsOnStart(x, y);
                    if (!bPatternClosing)
                        AddPatternPoint(lrv, x, y);
                    break;
                case MotionEventActions.Move:
                    if (!bPatternClosing && PatternPoints != null && PatternPoints.Count > 0)
                    {
                        PointF last = PatternPoints[PatternPoints.Count - 1];
                        if (Math.Abs(x - last.X) + Math.Abs(y - last.Y) >= nGlobalHandleSize / 4)
                            AddPatternPoint(lrv, x, y);
                    }
                    break;
                case MotionEventActions.Up:
                    // The pattern is made on the Up, so no touch of this gesture reaches the
                    // layer view after pattern mode has ended.
                    if (bPatternClosing && patternPolygon.IsOnStart(x, y))
                        CreatePattern(lrv);
                    bPatternClosing = false;
                    break;
            }
            return true;
        }

        void AddPatternPoint(LayerRelativeView lrv, float x, float y)
        {
            if (PatternPoints == null)
                PatternPoints = new List<PointF>();
            PatternPoints.Add(new PointF(x, y));

            if (patternPolygon == null)
            {
                patternPolygon = new PatternPolygon(lrv.Context, nGlobalHandleSize);
                patternPolygon.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                lrv.AddView(patternPolygon);
            }
            patternPolygon.AddPoints(PatternPoints);
            patternPolygon.Invalidate();
        }

        // The traced area filled with the selected object's picture, repeated at the size it is
        // shown, becomes a layer just above the other patterns (under the objects). Its picture
        // is saved as BaseDirectory/Patterns/PatternN.png.
        void CreatePattern(LayerRelativeView lrv)
        {
            try
            {
                LayerImageView source = selectedView;
                BitmapDrawable bd = source.Drawable as BitmapDrawable;
                List<PointF> points = new List<PointF>(PatternPoints);

                // pattern mode ends first, which also gives the source object back its lock and
                // alpha
                CancelPattern();

                if (bd == null || bd.Bitmap == null || source.Width < 1 || source.Height < 1)
                    return;

                float left = points[0].X, top = points[0].Y, right = left, bottom = top;
                foreach (PointF p in points)
                {
                    left = Math.Min(left, p.X);
                    top = Math.Min(top, p.Y);
                    right = Math.Max(right, p.X);
                    bottom = Math.Max(bottom, p.Y);
                }
                int w = (int)Math.Ceiling(right - left);
                int h = (int)Math.Ceiling(bottom - top);
                if (w < 1 || h < 1)
                    return;

                Path path = new Path();
                path.MoveTo(points[0].X - left, points[0].Y - top);
                for (int i = 1; i < points.Count; i++)
                    path.LineTo(points[i].X - left, points[i].Y - top);
                path.Close();

                Bitmap tile = GraphicsUtility.ScaleBitmapXY(bd.Bitmap, source.Width, source.Height, false, 1);
                Bitmap pattern = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
                Paint paint = new Paint(PaintFlags.AntiAlias);
                paint.SetStyle(Paint.Style.Fill);
                paint.SetShader(new BitmapShader(tile, Shader.TileMode.Repeat, Shader.TileMode.Repeat));
                new Canvas(pattern).DrawPath(path, paint);
                tile.Recycle();

                int n = 1;
                while (File.Exists(System.IO.Path.Combine(Model.BaseDirectory, "Patterns", "Pattern" + n + ".png")))
                    n++;
                string sFileName = "Patterns/Pattern" + n + ".png";
                Directory.CreateDirectory(System.IO.Path.Combine(Model.BaseDirectory, "Patterns"));
                FileStream fs = new FileStream(System.IO.Path.Combine(Model.BaseDirectory, sFileName), FileMode.Create, FileAccess.Write);
                pattern.Compress(Bitmap.CompressFormat.Png, 100, fs);
                fs.Close();

                // the object's names and ids stay, so the object information shows what it is
                DesignItem item = (DesignItem)source.dItem.Clone();
                item.Size = new System.Drawing.SizeF(w, h);
                item.Position = new System.Drawing.PointF(left, top);
                item.Width = w;
                item.Height = h;
                item.IsPattern = 1;
                item.IsLocked = 0;
                item.IsHidden = 0;
                item.Angle = 0;
                item.Var1 = 0;
                item.Var2 = string.Empty;
                item.ImageDirectory = Model.BaseDirectory;
                item.ImageFileName = sFileName;
                Model.Items.Add(item);

                LayerImageView imv = new LayerImageView(View.Context, this);
                imv.SetAdjustViewBounds(true);
                imv.SetScaleType(ImageView.ScaleType.FitXy);
                imv.SetBackgroundColor(Color.Transparent);
                imv.SetImageBitmap(pattern);
                imv.LayoutParameters = new RelativeLayout.LayoutParams(w, h);
                imv.SetX(left);
                imv.SetY(top);
                imv.DrawingCacheEnabled = true;
                imv.dItem = (DesignItem)item.Clone();
                imv.dItem.Size = item.Size;
                imv.dItem.Position = item.Position;
                imv.dItem.Width = item.Width;
                imv.dItem.Height = item.Height;
                lrv.AddView(imv, GetLastPatternPosition() + 1);

                bIsDirty = true;
                bDidSave = false;

                if (App.Settings.TipPatternCreated)
                {
                    string msg = "The traced area is filled with the object's picture.";
                    msg += System.Environment.NewLine;
                    msg += "It is a new object: select it to move, resize or delete it.";
                    App.ShowTipMessage("Pattern Created", msg, View.Context);
                }
            }
            catch { }
        }

        #endregion
    }
}
