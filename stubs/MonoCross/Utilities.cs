// Stand-in for MonoCross.Utilities (MXDevice.File on real files) and the MonoCross.Utilities namespaces the app imports.
using System.IO;

namespace MonoCross.Utilities
{
    public static class MXDevice
    {
        public static readonly MXFile File = new MXFile();
    }

    public class MXFile
    {
        // Full paths of the files directly in the folder; none when it is missing.
        public string[] GetFileNames(string directory)
        {
            return Directory.Exists(directory) ? Directory.GetFiles(directory) : new string[0];
        }

        public bool Exists(string path)
        {
            return System.IO.File.Exists(path) || Directory.Exists(path);
        }

        // Overwrites; a failed copy leaves no destination (callers check for it) rather than throwing.
        public void Copy(string source, string destination)
        {
            try
            {
                string dir = Path.GetDirectoryName(destination);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                System.IO.File.Copy(source, destination, true);
            }
            catch (IOException) { }
            catch (System.UnauthorizedAccessException) { }
        }

        public void CopyDirectory(string source, string destination, bool overwrite)
        {
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(source))
            {
                string target = Path.Combine(destination, Path.GetFileName(file));
                if (overwrite || !System.IO.File.Exists(target)) System.IO.File.Copy(file, target, true);
            }
            foreach (string dir in Directory.GetDirectories(source))
                CopyDirectory(dir, Path.Combine(destination, Path.GetFileName(dir)), overwrite);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}

namespace MonoCross.Utilities.Storage { internal static class NamespacePlaceholder { } }
namespace MonoCross.Utilities.Serializer { internal static class NamespacePlaceholder { } }
namespace MonoCross.Utilities.Serialization { internal static class NamespacePlaceholder { } }
namespace MonoCross.Utilities.Drawing { internal static class NamespacePlaceholder { } }
