// Stand-in for Android's android.media.ExifInterface (reads the JPEG's EXIF IFD0 tags) and android.media.Image.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        /// <summary>
        /// Only the Orientation tag is known, so GetAttribute gives null for every other tag even
        /// where the file holds it, unlike Android's ExifInterface, which reads the full EXIF tag
        /// set.
        /// </summary>
        static readonly Dictionary<int, string> Names = new Dictionary<int, string> { [0x0112] = TagOrientation };

        readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public ExifInterface(string filename)
        {
            if (filename == null) throw AndroidStandIn.JavaErrors.NullPointer("filename cannot be null");
            byte[] data;
            try { data = File.ReadAllBytes(filename); }
            catch (Exception e) { throw new Java.IO.FileNotFoundException(filename + ": " + e.Message); }
            ReadJpeg(data);
        }

        public string GetAttribute(string tag) => attributes.TryGetValue(tag, out var v) ? v : null;

        public int GetAttributeInt(string tag, int defaultValue) =>
            attributes.TryGetValue(tag, out var v) && int.TryParse(v, out int n) ? n : defaultValue;

        // Walks the JPEG markers to the APP1 "Exif" segment and reads IFD0's short/long tags.
        void ReadJpeg(byte[] d)
        {
            // A file that is not a JPEG yields no attributes here, whereas Android's ExifInterface
            // also reads EXIF from formats such as PNG, WebP and HEIF.
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return;
            int p = 2;
            while (p + 4 <= d.Length && d[p] == 0xFF)
            {
                int marker = d[p + 1];
                if (marker == 0xD9 || marker == 0xDA) return;
                int len = d[p + 2] << 8 | d[p + 3];
                if (marker == 0xE1 && len >= 8 && p + 2 + len <= d.Length &&
                    d[p + 4] == 'E' && d[p + 5] == 'x' && d[p + 6] == 'i' && d[p + 7] == 'f' && d[p + 8] == 0 && d[p + 9] == 0)
                {
                    ReadTiff(d, p + 10, p + 2 + len);
                    return;
                }
                p += 2 + len;
            }
        }

        void ReadTiff(byte[] d, int start, int end)
        {
            if (end - start < 8) return;
            bool little = d[start] == 'I' && d[start + 1] == 'I';
            if (!little && !(d[start] == 'M' && d[start + 1] == 'M')) return;
            int U16(int o) => little ? d[start + o] | d[start + o + 1] << 8 : d[start + o] << 8 | d[start + o + 1];
            int U32(int o) => little ? U16(o) | U16(o + 2) << 16 : U16(o) << 16 | U16(o + 2);
            int ifd = U32(4);
            if (ifd < 8 || start + ifd + 2 > end) return;
            int count = U16(ifd);
            for (int i = 0; i < count; i++)
            {
                int e = ifd + 2 + i * 12;
                if (start + e + 12 > end) return;
                if (!Names.TryGetValue(U16(e), out var name)) continue;
                int type = U16(e + 2);
                if (type == 3) attributes[name] = U16(e + 8).ToString();
                else if (type == 4) attributes[name] = ((uint)U32(e + 8)).ToString();
            }
        }
    }

    public abstract class Image : Java.Lang.Object
    {
    }
}
