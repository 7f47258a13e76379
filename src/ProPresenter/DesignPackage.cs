/*
 * Unpacks a saved design package into a folder and reads its layout.xml into an InteractiveDesign,
 * or makes an empty design when there is no package. Open reads the zip entry by entry, clearing
 * each top folder on its first entry, and notes the first top-level layout.xml. It then
 * deserializes that file and points the design's title, folder, background and items at the
 * unpacked copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;

namespace ProPresenter
{
    // Reads the package format the editor's save writes (InteractiveDesignActivity.ZipFiles): a zip
    // with the password below holding "<name>/layout.xml", "<name>/Layer1.png" and the object
    // pictures in "<name>/<category>/" folders.
    public static class DesignPackage
    {
        /// <summary>
        /// Favorites.Pack writes with this same value, so the packages it makes open here.
        /// </summary>
        public const string Password = "_Companion_#V18.0#";

        // A design with no objects yet, kept in folder.
        public static InteractiveDesign Empty(string title, string folder)
        {
            return new InteractiveDesign
            {
                Title = title,
                BaseDirectory = folder,
                Layout = Path.Combine(folder, "layout.xml"),
                Items = new List<DesignItem>()
            };
        }

        // Unpacks package into destDir and reads its layout.xml; null when the package cannot be
        // read. Each top folder of the package replaces the one of that name in destDir.
        public static InteractiveDesign Open(string package, string destDir, string title)
        {
            try
            {
                // This is a static SharpZipLib setting, so it holds for every later zip read or
                // written in the process.
                ZipConstants.DefaultCodePage = System.Text.Encoding.Default.CodePage;
                // The trailing separator keeps a sibling folder such as destDir + "2" from passing
                // the prefix test below.
                string root = Path.GetFullPath(destDir) + Path.DirectorySeparatorChar;
                HashSet<string> replaced = new HashSet<string>();
                string layout = null;

                using (ZipInputStream zip = new ZipInputStream(File.OpenRead(package)))
                {
                    zip.Password = Password;
                    ZipEntry entry;
                    while ((entry = zip.GetNextEntry()) != null)
                    {
                        string name = entry.Name.Replace('\\', '/').TrimStart('/');
                        if (name.Length == 0) continue;
                        // Entries at the zip's root go under the title folder, so "layout.xml"
                        // becomes "Favorites/layout.xml" for the title "Favorites".
                        if (!name.Contains('/')) name = title + "/" + name;
                        string target = Path.GetFullPath(Path.Combine(destDir, name));
                        // Entries whose resolved path falls outside destDir, for example through
                        // "..", are skipped.
                        if (!target.StartsWith(root, StringComparison.Ordinal)) continue;

                        string top = Path.Combine(destDir, name.Substring(0, name.IndexOf('/')));
                        // The set clears each top folder only on its first entry, so later entries
                        // of that folder are kept.
                        if (replaced.Add(top) && Directory.Exists(top)) Directory.Delete(top, true);

                        if (entry.IsDirectory)
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (FileStream fs = File.Create(target))
                            zip.CopyTo(fs);
                        // Only a layout.xml exactly one folder deep counts, and the first such
                        // entry wins: "Garden/layout.xml" qualifies, but "Garden/Trees/layout.xml"
                        // does not.
                        if (layout == null && name.Count(c => c == '/') == 1 && name.EndsWith("/layout.xml", StringComparison.OrdinalIgnoreCase))
                            layout = target;
                    }
                }
                if (layout == null) return null;

                InteractiveDesign design;
                using (FileStream fs = File.OpenRead(layout))
                    design = (InteractiveDesign)new XmlSerializer(typeof(InteractiveDesign)).Deserialize(fs);

                string folder = Path.GetDirectoryName(layout);
                design.Title = title;
                design.BaseDirectory = folder;
                design.Layout = layout;
                if (design.BasePhotograph == null) design.BasePhotograph = new BasePhotograph();
                if (string.IsNullOrEmpty(design.BasePhotograph.Image)) design.BasePhotograph.Image = "Layer1.png";
                if (design.Items == null) design.Items = new List<DesignItem>();
                foreach (DesignItem item in design.Items) item.ImageDirectory = folder;
                string image = Path.GetFileName(design.BasePhotograph.Image);
                // Files keeps the .png paths under the folder that contain the background's file
                // name; with "Layer1.png", the background itself matches and "Trees/oak.png" does
                // not.
                design.Files = Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories).Where(f => f.Contains(image)).ToArray();
                return design;
            }
            catch
            {
                // An unreadable zip, a file error or XML the serializer rejects all end here, and
                // files already written stay in place.
                return null;
            }
        }
    }
}
