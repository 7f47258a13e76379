using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;

namespace ProPresenter
{
    // The user's favourite objects: App.ModelFavorites, unpacked in libraryDir/Favorites and kept
    // across runs in the package App.favoritesFullPath (the format of a saved design).
    public class Favorites
    {
        static readonly Favorites _instance = new Favorites();
        public static Favorites Instance { get { return _instance; } }

        // Adds the object and its picture (ImageDirectory/ImageFileName) to the favourites, as an
        // unplaced gallery object, and writes the package again.
        public void Add(DesignItem item)
        {
            if (item == null || string.IsNullOrEmpty(item.ImageFileName)) return;
            string source = Path.Combine(item.ImageDirectory ?? string.Empty, item.ImageFileName);
            if (!File.Exists(source)) return;

            InteractiveDesign favorites = App.ModelFavorites;
            string folder = favorites.BaseDirectory;
            string target = Path.Combine(folder, item.ImageFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (Path.GetFullPath(source) != Path.GetFullPath(target)) File.Copy(source, target, true);

            DesignItem favorite = (DesignItem)item.Clone();
            favorite.ImageDirectory = folder;
            favorite.X = favorite.Y = favorite.Width = favorite.Height = 0;
            favorite.Size = SizeF.Empty;
            favorite.Position = PointF.Empty;
            favorite.Angle = favorite.Var1 = favorite.IsHidden = favorite.IsLocked = 0;
            favorite.Var2 = null;
            favorites.Items.RemoveAll(i => i.ImageFileName == favorite.ImageFileName && i.Common == favorite.Common);
            favorites.Items.Add(favorite);

            using (FileStream fs = File.Create(Path.Combine(folder, "layout.xml")))
                new XmlSerializer(typeof(InteractiveDesign)).Serialize(fs, favorites);
            Pack(folder, App.favoritesFullPath);
        }

        // Zips folder as the editor's ZipFiles does: password, a root entry "<folder name>/", then
        // every file under it named relative to the folder's parent.
        static void Pack(string folder, string package)
        {
            ZipConstants.DefaultCodePage = System.Text.Encoding.Default.CodePage;
            string parent = Path.GetDirectoryName(Path.GetFullPath(folder));
            string temp = package + ".new";
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(temp)))
            {
                zip.Password = DesignPackage.Password;
                zip.SetLevel(9);
                zip.PutNextEntry(new ZipEntry(Path.GetFileName(folder) + "/"));
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    zip.PutNextEntry(new ZipEntry(Path.GetRelativePath(parent, file).Replace('\\', '/')));
                    using (FileStream fs = File.OpenRead(file))
                        fs.CopyTo(zip);
                }
            }
            File.Move(temp, package, true);
        }
    }
}
