// Stand-in for Android's android.graphics.Bitmap and BitmapFactory; pixels live in a SkiaSharp SKBitmap.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Rgb565 = new Config("RGB_565");
            public static readonly Config Argb4444 = new Config("ARGB_4444");
            public static readonly Config Argb8888 = new Config("ARGB_8888");
            readonly string name;
            Config(string name) { this.name = name; }
            public override string ToString() => name;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat("JPEG", SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat("PNG", SKEncodedImageFormat.Png);
            readonly string name;
            internal readonly SKEncodedImageFormat Format;
            CompressFormat(string name, SKEncodedImageFormat format) { this.name = name; Format = format; }
            public override string ToString() => name;
        }

        SKBitmap sk;

        // ARGB_4444 is made as ARGB_8888, as Android does since API 19; RGB_565 is real 565 without alpha.
        internal Bitmap(SKBitmap sk, bool mutable)
        {
            this.sk = sk;
            Width = sk.Width;
            Height = sk.Height;
            IsMutable = mutable;
        }

        public int Width { get; }
        public int Height { get; }
        public bool IsMutable { get; }
        public bool IsRecycled { get; private set; }
        public bool HasAlpha => Sk.AlphaType != SKAlphaType.Opaque;
        public Config GetConfig() => Sk.ColorType == SKColorType.Rgb565 ? Config.Rgb565 : Config.Argb8888;

        internal SKBitmap Sk
        {
            get
            {
                // Every read through Sk on a recycled bitmap throws RuntimeException here. That
                // matches Android's message when drawing, but for GetPixel, GetPixels and Copy
                // Android throws IllegalStateException from its recycled check.
                if (IsRecycled) throw new Java.Lang.RuntimeException("Canvas: trying to use a recycled bitmap " + this);
                return sk;
            }
        }

        public void Recycle()
        {
            if (IsRecycled) return;
            IsRecycled = true;
            sk.Dispose();
            sk = null;
        }

        internal static SKBitmap Blank(int width, int height, Config config, bool hasAlpha = true)
        {
            if (width <= 0 || height <= 0) throw AndroidStandIn.JavaErrors.IllegalArgument("width and height must be > 0");
            bool rgb565 = config == Config.Rgb565;
            var b = new SKBitmap(new SKImageInfo(width, height, rgb565 ? SKColorType.Rgb565 : SKColorType.Rgba8888,
                rgb565 || !hasAlpha ? SKAlphaType.Opaque : SKAlphaType.Premul));
            b.Erase(hasAlpha ? SKColors.Transparent : SKColors.Black);
            return b;
        }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(Blank(width, height, config), true);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0) throw AndroidStandIn.JavaErrors.IllegalArgument("x and y must be >= 0");
            if (x + width > source.Width) throw AndroidStandIn.JavaErrors.IllegalArgument("x + width must be <= bitmap.width()");
            if (y + height > source.Height) throw AndroidStandIn.JavaErrors.IllegalArgument("y + height must be <= bitmap.height()");
            bool identity = m == null || m.IsIdentity;
            if (!source.IsMutable && x == 0 && y == 0 && width == source.Width && height == source.Height && identity)
                return source;

            var srcRect = SKRect.Create(x, y, width, height);
            var dstRect = SKRect.Create(0, 0, width, height);
            var config = source.GetConfig();
            SKRect device = dstRect;
            bool transformed = false;
            if (!identity)
            {
                device = m.M.MapRect(dstRect);
                transformed = !Matrix.RectStaysRect(m.M);
                if (transformed) config = Config.Argb8888;
            }
            int nw = (int)Math.Round(device.Width), nh = (int)Math.Round(device.Height);
            SKBitmap result = Blank(nw, nh, config, source.HasAlpha || transformed);
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { IsAntialias = transformed })
            using (var image = SKImage.FromPixels(source.Sk.PeekPixels()))
            {
                canvas.Translate(-device.Left, -device.Top);
                if (!identity) canvas.Concat(m.M);
                canvas.DrawImage(image, srcRect, dstRect, filter ? Canvas.Filtered : Canvas.Nearest, paint);
            }
            return new Bitmap(result, true);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var m = new Matrix();
            m.SetScale(dstWidth / (float)src.Width, dstHeight / (float)src.Height);
            return CreateBitmap(src, 0, 0, src.Width, src.Height, m, filter);
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            var src = Sk;
            SKBitmap dst = Blank(Width, Height, config, HasAlpha);
            using (var canvas = new SKCanvas(dst))
                canvas.DrawBitmap(src, 0, 0);
            return new Bitmap(dst, isMutable);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (IsRecycled) throw AndroidStandIn.JavaErrors.IllegalState("Can't compress a recycled bitmap");
            if (quality < 0 || quality > 100) throw AndroidStandIn.JavaErrors.IllegalArgument("quality must be 0..100");
            if (stream == null) throw AndroidStandIn.JavaErrors.NullPointer(null);
            return sk.Encode(stream, format.Format, quality);
        }

        public int GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height) throw AndroidStandIn.JavaErrors.IllegalArgument("pixel outside the bitmap");
            return unchecked((int)(uint)Sk.GetPixel(x, y));
        }

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            if (width == 0 || height == 0) return;
            // Android also throws IllegalArgumentException when the absolute stride is less than
            // width; this stub has no such check.
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > Width || y + height > Height)
                throw AndroidStandIn.JavaErrors.IllegalArgument("rectangle outside the bitmap");
            var row = new int[width];
            var info = new SKImageInfo(width, 1, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            var handle = GCHandle.Alloc(row, GCHandleType.Pinned);
            try
            {
                using var pixmap = Sk.PeekPixels();
                for (int j = 0; j < height; j++)
                {
                    pixmap.ReadPixels(info, handle.AddrOfPinnedObject(), width * 4, x, y + j);
                    Array.Copy(row, 0, pixels, offset + j * stride, width);
                }
            }
            finally { handle.Free(); }
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
            public bool InMutable { get; set; }
            public bool InScaled { get; set; } = true;
            public bool InDither { get; set; }
            public bool InPurgeable { get; set; }
            public bool InInputShareable { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            byte[] data;
            try { data = System.IO.File.ReadAllBytes(pathName); }
            catch (Exception) { return Decode(null, opts, 1f); }
            return Decode(data, opts, 1f);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if ((offset | length) < 0 || data.Length < offset + length) throw AndroidStandIn.JavaErrors.IndexOutOfBounds("length=" + data.Length + "; offset=" + offset + "; count=" + length);
            var part = new byte[length];
            Array.Copy(data, offset, part, 0, length);
            return Decode(part, null, 1f);
        }

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        /// <summary>
        /// outPadding is ignored here; Android fills it with the nine-patch padding, or with -1 on
        /// each side when the image has none.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            if (stream == null) return null;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Decode(ms.ToArray(), opts, 1f);
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => DecodeResource(res, id, null);

        // Resources in drawable/ are mdpi (160 dpi): scaled to the screen density as Android does unless InScaled is off.
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
        {
            string path = AndroidStandIn.DrawableLoader.PathOf(id);
            if (path == null) return null;
            float scale = opts == null || opts.InScaled ? AndroidStandIn.Host.Density : 1f;
            return Decode(System.IO.File.ReadAllBytes(path), opts, scale);
        }

        static Bitmap Decode(byte[] data, Options opts, float scale)
        {
            if (opts != null) { opts.OutWidth = -1; opts.OutHeight = -1; }
            if (data == null || data.Length == 0) return null;
            using (var skData = SKData.CreateCopy(data))
            using (var codec = SKCodec.Create(skData))
            {
                if (codec == null) return null;
                int sample = 1;
                while (opts != null && sample * 2 <= opts.InSampleSize) sample *= 2;
                bool jpeg = codec.EncodedFormat == SKEncodedImageFormat.Jpeg;
                int w = codec.Info.Width, h = codec.Info.Height;
                if (sample > 1)
                {
                    w = jpeg ? (w + sample - 1) / sample : Math.Max(1, w / sample);
                    h = jpeg ? (h + sample - 1) / sample : Math.Max(1, h / sample);
                }
                if (scale != 1f) { w = (int)(w * scale + 0.5f); h = (int)(h * scale + 0.5f); }
                if (opts != null)
                {
                    opts.OutWidth = w;
                    opts.OutHeight = h;
                    if (opts.InJustDecodeBounds) return null;
                }
                bool opaque = codec.Info.AlphaType == SKAlphaType.Opaque;
                var size = sample > 1 ? codec.GetScaledDimensions(1f / sample) : codec.Info.Size;
                var info = new SKImageInfo(size.Width, size.Height, SKColorType.Rgba8888, opaque ? SKAlphaType.Opaque : SKAlphaType.Premul);
                SKBitmap decoded = SKBitmap.Decode(codec, info);
                if (decoded == null) return null;
                var config = opts != null && opts.InPreferredConfig == Bitmap.Config.Rgb565 && opaque ? Bitmap.Config.Rgb565 : Bitmap.Config.Argb8888;
                if (decoded.Width != w || decoded.Height != h || config == Bitmap.Config.Rgb565)
                {
                    var target = new SKBitmap(new SKImageInfo(w, h, config == Bitmap.Config.Rgb565 ? SKColorType.Rgb565 : SKColorType.Rgba8888, info.AlphaType));
                    decoded.ScalePixels(target, Canvas.Filtered);
                    decoded.Dispose();
                    decoded = target;
                }
                return new Bitmap(decoded, opts != null && opts.InMutable);
            }
        }
    }
}
