// Stand-in for Java's java.io.File (on real files) and exceptions, Android's android.os.Environment, StatFs and android.net.Uri.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = Normalize(pathname ?? throw AndroidStandIn.JavaErrors.NullPointer(null)); }
        /// <summary>
        /// A null child with a non-null parent gives the parent's own path here, because Join
        /// appends "/" and an empty string and Normalize strips the trailing slash, whereas Java's
        /// File throws NullPointerException.
        /// </summary>
        public File(string parent, string child) : this(parent == null ? child : Join(Normalize(parent), child)) { }
        public File(File parent, string child) : this(parent?.Path, child) { }

        static string Normalize(string p)
        {
            var sb = new StringBuilder();
            foreach (char ch in p)
                if (ch != '/' || sb.Length == 0 || sb[sb.Length - 1] != '/') sb.Append(ch);
            if (sb.Length > 1 && sb[sb.Length - 1] == '/') sb.Length--;
            return sb.ToString();
        }

        static string Join(string parent, string child) =>
            parent.Length == 0 ? "/" + child : parent.EndsWith("/") ? parent + child : parent + "/" + child;

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.IsPathRooted(Path) ? Path : System.IO.Path.GetFullPath(Path);
        public string Parent
        {
            get
            {
                int i = Path.LastIndexOf('/');
                return i < 0 ? null : i == 0 ? (Path.Length > 1 ? "/" : null) : Path.Substring(0, i);
            }
        }
        public File ParentFile => Parent == null ? null : new File(Parent);
        public bool IsDirectory => Directory.Exists(AbsolutePath);
        public bool IsFile => System.IO.File.Exists(AbsolutePath);

        public bool Exists() => IsFile || IsDirectory;

        public bool Mkdirs()
        {
            if (Exists()) return false;
            if (IsFileOnTheWay()) return false;
            return Try(() => Directory.CreateDirectory(AbsolutePath));
        }

        bool IsFileOnTheWay()
        {
            for (var f = ParentFile; f != null; f = f.ParentFile)
                if (f.IsFile) return true;
            return false;
        }

        static bool Try(Action a)
        {
            try { a(); return true; }
            catch (Exception) { return false; }
        }

        public override string ToString() => Path;
        public override bool Equals(object obj) => obj is File f && f.Path == Path;
        public override int GetHashCode() => Path.GetHashCode();
    }
}

namespace Android.OS
{
    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public static readonly string DirectoryDcim = "DCIM";
        public static readonly string DirectoryDocuments = "Documents";
        public static readonly string DirectoryPictures = "Pictures";

        // <Root>/sdcard, made on first use as a device has it.
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var dir = new Java.IO.File(System.IO.Path.Combine(AndroidStandIn.Host.Root, "sdcard"));
                Directory.CreateDirectory(dir.AbsolutePath);
                return dir;
            }
        }

        /// <summary>
        /// Always reports mounted, whereas Android reports the storage's current state, such as
        /// unmounted or removed.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var dir = new Java.IO.File(ExternalStorageDirectory, type);
            // The directory is created here, whereas Android's getExternalStoragePublicDirectory
            // returns the path without making it, so there it may not exist yet.
            Directory.CreateDirectory(dir.AbsolutePath);
            return dir;
        }
    }

    public class StatFs : Java.Lang.Object
    {
        readonly DriveInfo drive;

        public StatFs(string path)
        {
            string full = System.IO.Path.GetFullPath(path);
            drive = DriveInfo.GetDrives()
                .Where(d => full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault(d => { try { return d.TotalSize > 0; } catch (Exception) { return false; } })
                ?? throw AndroidStandIn.JavaErrors.IllegalArgument("Invalid path: " + path);
        }

        public long AvailableBytes => drive.AvailableFreeSpace;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
            int colon = text.IndexOf(':');
            int stop = text.IndexOfAny(new[] { '/', '?', '#' });
            string rest = text;
            if (colon > 0 && (stop < 0 || colon < stop))
            {
                Scheme = text.Substring(0, colon);
                rest = text.Substring(colon + 1);
            }
            int end = rest.IndexOfAny(new[] { '?', '#' });
            if (end >= 0) rest = rest.Substring(0, end);
            if (rest.StartsWith("//"))
            {
                int slash = rest.IndexOf('/', 2);
                EncodedAuthority = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
                rest = slash < 0 ? "" : rest.Substring(slash);
            }
            bool opaque = Scheme != null && !rest.StartsWith("/") && EncodedAuthority == null;
            EncodedPath = opaque ? null : rest;
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw AndroidStandIn.JavaErrors.NullPointer("uriString"));

        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null) throw AndroidStandIn.JavaErrors.NullPointer("file");
            string path = string.Join("/", file.Path.Split('/').Select(System.Uri.EscapeDataString));
            return new Uri("file://" + (path.StartsWith("/") ? "" : "/") + path);
        }

        public string Scheme { get; }
        public string EncodedAuthority { get; }
        public string EncodedPath { get; }
        public string Authority => EncodedAuthority == null ? null : System.Uri.UnescapeDataString(EncodedAuthority);
        public string Path => EncodedPath == null ? null : System.Uri.UnescapeDataString(EncodedPath);

        public string LastPathSegment
        {
            get
            {
                var segments = (EncodedPath ?? "").Split('/').Where(s => s.Length > 0).ToArray();
                return segments.Length == 0 ? null : System.Uri.UnescapeDataString(segments[segments.Length - 1]);
            }
        }

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace AndroidStandIn
{
    // Java's IllegalStateException, IllegalArgumentException, NullPointerException and IndexOutOfBoundsException are
    // RuntimeExceptions; the stand-in's Java.Lang has RuntimeException, so they are thrown as that with Java's message.
    internal static class JavaErrors
    {
        internal static Java.Lang.RuntimeException IllegalState(string message) => new Java.Lang.RuntimeException(message);
        internal static Java.Lang.RuntimeException IllegalArgument(string message) => new Java.Lang.RuntimeException(message);
        internal static Java.Lang.RuntimeException NullPointer(string message) => new Java.Lang.RuntimeException(message);
        internal static Java.Lang.RuntimeException IndexOutOfBounds(string message) => new Java.Lang.RuntimeException(message);
    }
}
