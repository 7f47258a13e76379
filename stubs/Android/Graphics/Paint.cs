// Stand-in for Android's android.graphics.Paint, Shader (BitmapShader, RadialGradient), Typeface and PixelFormat (Format).
using SkiaSharp;

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style(SKPaintStyle.Fill);
            public static readonly Style Stroke = new Style(SKPaintStyle.Stroke);
            public static readonly Style FillAndStroke = new Style(SKPaintStyle.StrokeAndFill);
            internal readonly SKPaintStyle Sk;
            Style(SKPaintStyle sk) { Sk = sk; }
        }

        Style style = Style.Fill;
        Shader shader;

        public Paint() : this(0) { }

        // FILTER_BITMAP_FLAG is among the flags every new Paint has since API 28.
        public Paint(PaintFlags flags)
        {
            AntiAlias = (flags & PaintFlags.AntiAlias) != 0;
            Dither = (flags & PaintFlags.Dither) != 0;
        }

        public Color Color { get; set; } = Color.Black;
        public int Alpha { get => Color.A; set => Color = new Color(Color.R, Color.G, Color.B, value); }
        public float StrokeWidth { get; set; }
        public bool AntiAlias { get; set; }
        public bool FilterBitmap { get; set; } = true;
        public bool Dither { get; set; }

        /// <summary>
        /// A null style falls back to Fill here, whereas Android's setStyle dereferences it and
        /// throws NullPointerException.
        /// </summary>
        public void SetStyle(Style style) { this.style = style ?? Style.Fill; }
        public Shader SetShader(Shader shader) { this.shader = shader; return shader; }

        internal SKPaint ToSk() => new SKPaint
        {
            Color = new SKColor(unchecked((uint)(int)Color)),
            IsAntialias = AntiAlias,
            IsDither = Dither,
            Style = style.Sk,
            StrokeWidth = StrokeWidth,
            Shader = shader?.Create(),
        };

        internal SKSamplingOptions Sampling => FilterBitmap ? Canvas.Filtered : Canvas.Nearest;
    }

    [System.Flags]
    public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4 }

    public abstract class Shader : Java.Lang.Object
    {
        public sealed class TileMode : Java.Lang.Object
        {
            public static readonly TileMode Clamp = new TileMode(SKShaderTileMode.Clamp);
            public static readonly TileMode Repeat = new TileMode(SKShaderTileMode.Repeat);
            internal readonly SKShaderTileMode Sk;
            TileMode(SKShaderTileMode sk) { Sk = sk; }
        }

        internal abstract SKShader Create();
    }

    public class BitmapShader : Shader
    {
        readonly Bitmap bitmap;
        readonly TileMode tileX, tileY;

        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
        {
            this.bitmap = bitmap;
            this.tileX = tileX;
            this.tileY = tileY;
        }

        internal override SKShader Create() => SKShader.CreateBitmap(bitmap.Sk, tileX.Sk, tileY.Sk);
    }

    public class RadialGradient : Shader
    {
        readonly float x, y, radius;
        readonly Color center, edge;
        readonly TileMode tile;

        public RadialGradient(float centerX, float centerY, float radius, Color centerColor, Color edgeColor, TileMode tileMode)
        {
            if (radius <= 0) throw AndroidStandIn.JavaErrors.IllegalArgument("radius must be > 0");
            x = centerX; y = centerY; this.radius = radius;
            center = centerColor; edge = edgeColor; tile = tileMode;
        }

        internal override SKShader Create() => SKShader.CreateRadialGradient(new SKPoint(x, y), radius,
            new[] { new SKColor(unchecked((uint)(int)center)), new SKColor(unchecked((uint)(int)edge)) }, tile.Sk);
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    /// <summary>
    /// Typeface has no members here, so no typeface can be created or chosen, unlike Android's,
    /// which has Create and default faces.
    /// </summary>
    public class Typeface : Java.Lang.Object { }

    public enum Format { Opaque = -1, Transparent = -2, Translucent = -3 }
}
