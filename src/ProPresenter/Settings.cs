/*
 * Keeps the user's settings as XML at App.appdataDir, serialized with XmlSerializer from the
 * public read/write properties. Read deserializes a fresh instance and copies each property onto
 * this one. Write serializes this instance over the file. Both hold one static lock, so within the
 * process Read never sees a file that Write has half written. While App.appdataDir is null, both
 * return without doing anything.
 */
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace ProPresenter
{
    // The user's settings, kept as Settings.xml in the app's folder.
    public class Settings
    {
        /// <summary>
        /// Static, so every instance shares it. It orders only threads of this process.
        /// </summary>
        static readonly object fileLock = new object();

        public string Name { get; set; } = string.Empty;
        public string Company { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string Address1 { get; set; } = string.Empty;
        public string Address2 { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Zip { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Salesperson { get; set; } = string.Empty;
        public string UserCode { get; set; } = string.Empty;

        public bool IsInTrial { get; set; } = true;
        public bool LockBackground { get; set; }
        public bool ObjectsToFront { get; set; } = true;
        public bool SmartOrdering { get; set; } = true;

        public bool Zone1 { get; set; } = true;
        public bool Zone2 { get; set; } = true;
        public bool Zone3 { get; set; } = true;
        public bool Zone4 { get; set; } = true;
        public bool Zone5 { get; set; } = true;
        public bool Zone6 { get; set; } = true;
        public bool Zone7 { get; set; } = true;
        public bool Zone8 { get; set; } = true;
        public bool Zone9 { get; set; } = true;
        public bool Zone10 { get; set; } = true;

        public bool TipWelcome { get; set; } = true;
        public bool TipDropbox { get; set; } = true;
        public bool TipUseAsPattern { get; set; } = true;
        public bool TipPatternCreated { get; set; } = true;
        public bool TipLockToBackground { get; set; } = true;
        public bool TipRotation { get; set; } = true;
        public bool TipMigrate { get; set; } = true;

        static string FilePath
        {
            get { return App.appdataDir == null ? null : Path.Combine(App.appdataDir, "Settings.xml"); }
        }

        // Loads the stored values; without a readable file the current values stay.
        public void Read()
        {
            string path = FilePath;
            lock (fileLock)
            {
                // This is checked inside the lock, so a Write that is already running completes
                // before the file is tested.
                if (path == null || !File.Exists(path)) return;
                Settings stored;
                try
                {
                    using (FileStream fs = File.OpenRead(path))
                        stored = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(fs);
                }
                catch
                {
                    // A file that fails to parse is skipped quietly, every current value stays,
                    // and no error reaches the caller.
                    return;
                }
                // XmlSerializer starts from a new Settings. An element missing from the file
                // therefore arrives as its initializer default (IsInTrial true, for example) and
                // replaces the current value here.
                foreach (PropertyInfo p in typeof(Settings).GetProperties())
                    p.SetValue(this, p.GetValue(stored));
            }
        }

        public void Write()
        {
            string path = FilePath;
            if (path == null) return;
            lock (fileLock)
            {
                // Creates the folder if it is missing. File.Create then truncates any old file,
                // and an I/O error propagates, unlike in Read.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream fs = File.Create(path))
                    new XmlSerializer(typeof(Settings)).Serialize(fs, this);
            }
        }
    }
}
