// Stand-in for Android's android.content.ContentResolver, android.database.ICursor and android.provider.MediaStore over the stand-in's gallery.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Database;
using Android.Graphics;
using Android.Provider;
using Uri = Android.Net.Uri;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        void Close();
    }

    public class CursorIndexOutOfBoundsException : Java.Lang.RuntimeException
    {
        public CursorIndexOutOfBoundsException(string message) : base(message) { }
    }

    // A cursor over rows held in memory (Android's MatrixCursor).
    internal sealed class RowCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows;

        internal RowCursor(string[] columns, List<object[]> rows) { this.columns = columns; this.rows = rows; Position = -1; }

        public int Count => rows.Count;
        int Position { get; set; }
        bool IsClosed { get; set; }

        bool MoveTo(int position)
        {
            Position = Math.Max(-1, Math.Min(position, rows.Count));
            return Position >= 0 && Position < rows.Count;
        }

        public bool MoveToFirst() => MoveTo(0);
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

        object Value(int column)
        {
            if (IsClosed) throw AndroidStandIn.JavaErrors.IllegalState("Cursor is closed");
            if (Position < 0 || Position >= rows.Count)
                throw new CursorIndexOutOfBoundsException("Index " + Position + " requested, with a size of " + rows.Count);
            if (column < 0 || column >= columns.Length)
                throw new CursorIndexOutOfBoundsException("Requested column: " + column + ", # of columns: " + columns.Length);
            return rows[Position][column];
        }

        public string GetString(int columnIndex) => Value(columnIndex)?.ToString();
        /// <summary>
        /// A value that does not parse as a number gives 0 here, whereas Android's MatrixCursor
        /// parses it with Integer.parseInt and throws NumberFormatException.
        /// </summary>
        public int GetInt(int columnIndex) => Value(columnIndex) is object v && long.TryParse(v.ToString(), out long n) ? (int)n : 0;
        public void Close() { IsClosed = true; }
    }
}

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        const string DocumentsAuthority = "com.android.providers.media.documents";
        static readonly string[] MediaColumns = { "_id", "_data", "orientation", "_display_name" };
        static readonly string[] DocumentColumns = { "document_id", "_display_name" };

        public ContentResolver(Context context) { }

        // The gallery row (1-based id) a media or media-document uri names, or 0.
        static int GalleryId(Uri uri, out bool document)
        {
            document = uri.Authority == DocumentsAuthority;
            string id = uri.LastPathSegment;
            if (document) id = id?.StartsWith("image:") == true ? id.Substring(6) : null;
            else if (uri.Authority != "media" || uri.Path?.StartsWith(MediaStore.Images.Media.ExternalContentUri.Path + "/") != true) id = null;
            return int.TryParse(id, out int n) && n >= 1 && n <= AndroidStandIn.Host.Gallery.Count ? n : 0;
        }

        static object[] MediaRow(int id)
        {
            string path = AndroidStandIn.Host.Gallery[id - 1];
            int degrees = 0;
            try
            {
                switch (new Android.Media.ExifInterface(path).GetAttributeInt(Android.Media.ExifInterface.TagOrientation, 1))
                {
                    case 6: degrees = 90; break;
                    case 3: degrees = 180; break;
                    case 8: degrees = 270; break;
                }
            }
            catch (Java.IO.IOException) { }
            return new object[] { id, path, degrees, System.IO.Path.GetFileName(path) };
        }

        /// <summary>
        /// sortOrder is ignored, so rows come in gallery order, whereas Android applies it to the
        /// query as an SQL ORDER BY clause.
        /// </summary>
        public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            if (uri == null) throw AndroidStandIn.JavaErrors.NullPointer("uri");
            if (uri.Scheme != "content") return null;
            int id = GalleryId(uri, out bool document);
            string[] columns;
            var rows = new List<object[]>();
            if (document)
            {
                columns = DocumentColumns;
                if (id > 0) rows.Add(new object[] { "image:" + id, System.IO.Path.GetFileName(AndroidStandIn.Host.Gallery[id - 1]) });
            }
            else if (uri.Authority == "media")
            {
                columns = MediaColumns;
                if (uri.Path == MediaStore.Images.Media.ExternalContentUri.Path)
                    rows.AddRange(Enumerable.Range(1, AndroidStandIn.Host.Gallery.Count).Select(MediaRow));
                else if (id > 0)
                    rows.Add(MediaRow(id));
                rows = Select(columns, rows, selection, selectionArgs);
            }
            else return null;

            projection = projection ?? columns;
            var indexes = projection.Select(p => Array.IndexOf(columns, p)).ToArray();
            if (!document && indexes.Any(i => i < 0))
                throw AndroidStandIn.JavaErrors.IllegalArgument("Invalid column " + projection[Array.IndexOf(indexes, -1)]);
            var projected = rows.Select(r => indexes.Select(i => i < 0 ? null : r[i]).ToArray()).ToList();
            return new RowCursor(projection, projected);
        }

        // Selections of the form "column = ?" (joined by AND), as the app writes them.
        static List<object[]> Select(string[] columns, List<object[]> rows, string selection, string[] args)
        {
            if (string.IsNullOrWhiteSpace(selection)) return rows;
            var terms = Regex.Split(selection.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase);
            for (int t = 0; t < terms.Length; t++)
            {
                var m = Regex.Match(terms[t], @"^\s*(\w+)\s*=\s*\?\s*$");
                // Any other form, such as LIKE, OR or a literal value in place of ?, throws here,
                // whereas Android's media provider hands the selection to SQLite as a WHERE
                // clause.
                if (!m.Success || args == null || t >= args.Length)
                    throw AndroidStandIn.JavaErrors.IllegalArgument("Unsupported selection: " + selection);
                int col = Array.IndexOf(columns, m.Groups[1].Value);
                if (col < 0) throw AndroidStandIn.JavaErrors.IllegalArgument("Invalid column " + m.Groups[1].Value);
                string want = args[t];
                rows = rows.Where(r => r[col]?.ToString() == want).ToList();
            }
            return rows;
        }

        public Stream OpenInputStream(Uri uri)
        {
            string path = null;
            // A null uri fails here with .NET's NullReferenceException rather than Java's
            // NullPointerException, and schemes other than file and content, such as
            // android.resource, end in FileNotFoundException, where Android opens them.
            if (uri.Scheme == "file") path = uri.Path;
            else if (uri.Scheme == "content")
            {
                int id = GalleryId(uri, out _);
                if (id > 0) path = AndroidStandIn.Host.Gallery[id - 1];
                // The stand-in's FileProvider names the file's absolute path after the authority.
                else if (uri.Authority?.EndsWith(".fileprovider") == true) path = uri.Path;
            }
            if (path == null) throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            try { return System.IO.File.OpenRead(path); }
            catch (Exception e) { throw new Java.IO.FileNotFoundException(path + ": " + e.Message); }
        }
    }
}

namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public sealed class Images : Java.Lang.Object
        {
            public abstract class ImageColumns
            {
                public const string Data = "_data";
            }

            public sealed class Media : Java.Lang.Object
            {
                public static class InterfaceConsts
                {
                    public const string Id = "_id";
                }

                public static Uri ExternalContentUri { get; } = Uri.Parse("content://media/external/images/media");

                public static Bitmap GetBitmap(Android.Content.ContentResolver cr, Uri url)
                {
                    using (var input = cr.OpenInputStream(url))
                        return BitmapFactory.DecodeStream(input);
                }
            }
        }
    }
}
