// Stand-in for Android's android.widget.ImageView (keeps its drawable; draws it in its bounds by its scale type).
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    public class ImageView : View
    {
        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType Matrix = new ScaleType(), FitXy = new ScaleType(), FitStart = new ScaleType(),
                FitCenter = new ScaleType(), FitEnd = new ScaleType(), Center = new ScaleType(), CenterCrop = new ScaleType(),
                CenterInside = new ScaleType();
            ScaleType() { }
        }

        Drawable drawable;
        ScaleType scaleType = ScaleType.FitCenter;
        bool adjustViewBounds;
        int imageAlpha = 255;

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable => drawable;

        public void SetImageDrawable(Drawable d)
        {
            drawable = d;
            RequestLayout();
            Invalidate();
        }

        public void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(Resources, bm));
        public void SetImageResource(int resId) => SetImageDrawable(resId == 0 ? null : DrawableLoader.Load(resId));

        public void SetScaleType(ScaleType scaleType)
        {
            // A null scale type falls back to FitCenter here, while Android's ImageView throws a
            // NullPointerException.
            this.scaleType = scaleType ?? ScaleType.FitCenter;
            Invalidate();
        }

        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
            this.adjustViewBounds = adjustViewBounds;
            RequestLayout();
        }

        public void SetAlpha(int alpha)
        {
            imageAlpha = alpha & 0xff;
            Invalidate();
        }

        internal override (int w, int h) ContentSize(int widthSpec, int heightSpec)
            => drawable == null ? (0, 0) : (Math.Max(0, drawable.IntrinsicWidth), Math.Max(0, drawable.IntrinsicHeight));

        // With adjustViewBounds a side not fixed by its spec follows the drawable's aspect ratio.
        internal override void OnMeasure(int widthSpec, int heightSpec)
        {
            base.OnMeasure(widthSpec, heightSpec);
            int iw = drawable?.IntrinsicWidth ?? 0, ih = drawable?.IntrinsicHeight ?? 0;
            if (!adjustViewBounds || iw <= 0 || ih <= 0)
                return;
            // The ratio is applied only when exactly one side is Exactly. Android's ImageView also
            // adjusts when neither side is Exactly, keeping the drawable's aspect ratio within the
            // AtMost limits.
            bool wFixed = SpecMode(widthSpec) == Exactly, hFixed = SpecMode(heightSpec) == Exactly;
            if (wFixed && !hFixed)
                measuredH = Resolve((measuredW - padL - padR) * ih / iw + padT + padB, heightSpec);
            else if (hFixed && !wFixed)
                measuredW = Resolve((measuredH - padT - padB) * iw / ih + padL + padR, widthSpec);
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (drawable == null)
                return;
            int vw = Width - padL - padR, vh = Height - padT - padB;
            int iw = drawable.IntrinsicWidth, ih = drawable.IntrinsicHeight;
            int l = 0, t = 0, w = vw, h = vh;
            if (iw > 0 && ih > 0 && scaleType != ScaleType.FitXy)
            {
                float fit = Math.Min(vw / (float)iw, vh / (float)ih), s = 1;
                if (scaleType == ScaleType.FitCenter || scaleType == ScaleType.FitStart || scaleType == ScaleType.FitEnd) s = fit;
                else if (scaleType == ScaleType.CenterCrop) s = Math.Max(vw / (float)iw, vh / (float)ih);
                else if (scaleType == ScaleType.CenterInside) s = Math.Min(1, fit);
                w = (int)Math.Round(iw * s);
                h = (int)Math.Round(ih * s);
                if (scaleType == ScaleType.FitEnd) { l = vw - w; t = vh - h; }
                else if (scaleType != ScaleType.FitStart && scaleType != ScaleType.Matrix) { l = (vw - w) / 2; t = (vh - h) / 2; }
            }
            canvas.Save();
            canvas.ClipRect(padL, padT, padL + vw, padT + vh);
            drawable.SetBounds(padL + l, padT + t, padL + l + w, padT + t + h);
            if (imageAlpha != 255)
                drawable.Alpha = imageAlpha;
            drawable.Draw(canvas);
            canvas.Restore();
        }
    }
}
