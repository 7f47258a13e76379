// Stand-in for the app's compiled resources (aapt): ids by reflection on the app's Resource classes, files from the output folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AndroidStandIn
{
    internal static class AppResources
    {
        static Assembly app;
        static Dictionary<string, Dictionary<string, int>> ids;
        static Dictionary<string, string> colors;

        internal static string Dir => Path.Combine(AppContext.BaseDirectory, "Resources");
        internal static string AssetsDir => Path.Combine(AppContext.BaseDirectory, "Assets");

        // The assembly holding TelnoBex.Droid.Resource, loaded from the output folder when no one has loaded it yet.
        internal static Assembly App
        {
            get
            {
                if (app != null) return app;
                app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetType("TelnoBex.Droid.Resource", false) != null);
                string file = Path.Combine(AppContext.BaseDirectory, "TelnoBex.Droid.dll");
                if (app == null && File.Exists(file)) app = Assembly.LoadFrom(file);
                return app ?? throw new InvalidOperationException("The app assembly (TelnoBex.Droid.Resource) was not found.");
            }
        }

        // Kind -> name -> id over every class named Resource in the app (TelnoBex.Droid.Resource first).
        static Dictionary<string, Dictionary<string, int>> Ids
        {
            get
            {
                if (ids != null) return ids;
                var map = new Dictionary<string, Dictionary<string, int>>();
                Type[] types;
                try { types = App.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type res in types.Where(t => t.Name == "Resource" && !t.IsNested).OrderBy(t => t.FullName == "TelnoBex.Droid.Resource" ? 0 : 1))
                    foreach (Type kind in res.GetNestedTypes())
                    {
                        if (!map.TryGetValue(kind.Name, out var names)) map[kind.Name] = names = new Dictionary<string, int>();
                        foreach (FieldInfo f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                            names.TryAdd(f.Name, (int)f.GetValue(null));
                    }
                return ids = map;
            }
        }

        internal static int IdOf(string kind, string name) =>
            Ids.TryGetValue(kind, out var names) && names.TryGetValue(name, out int id) ? id : 0;

        internal static string NameOf(string kind, int id) =>
            Ids.TryGetValue(kind, out var names) ? names.FirstOrDefault(p => p.Value == id).Key : null;

        // An item of a style of values/*.xml (style names with '.' stand as '_' in the Resource class), else null.
        internal static string StyleItem(int styleId, string item)
        {
            string name = NameOf("Style", styleId);
            if (name == null || !Directory.Exists(Path.Combine(Dir, "values"))) return null;
            // Only the style's own items are searched: a parent attribute or a dotted parent name
            // is not followed, while Android resolves items inherited from parents.
            return Directory.GetFiles(Path.Combine(Dir, "values"), "*.xml").SelectMany(f => XDocument.Load(f).Descendants("style"))
                .Where(st => ((string)st.Attribute("name")).Replace('.', '_') == name).SelectMany(st => st.Elements("item"))
                .Where(i => (string)i.Attribute("name") == item).Select(i => i.Value.Trim()).FirstOrDefault();
        }

        // A colour of values/*.xml as 0xAARRGGBB (#RGB, #ARGB, #RRGGBB, #AARRGGBB or @color/other).
        internal static int ColorOf(int id)
        {
            string name = NameOf("Color", id);
            if (colors == null)
            {
                colors = new Dictionary<string, string>();
                // Only the plain values folder is read, so colours in qualified folders such as
                // values-night, or in color selector files, are not found, while Android picks
                // them by configuration.
                if (Directory.Exists(Path.Combine(Dir, "values")))
                    foreach (string file in Directory.GetFiles(Path.Combine(Dir, "values"), "*.xml"))
                        foreach (XElement c in XDocument.Load(file).Descendants("color"))
                            colors[(string)c.Attribute("name")] = c.Value.Trim();
            }
            for (int hops = 0; name != null && colors.TryGetValue(name, out string v) && hops < 8; hops++)
            {
                if (v.StartsWith("@color/")) { name = v.Substring(7); continue; }
                string hex = v.TrimStart('#');
                if (hex.Length <= 4) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
                uint argb = uint.Parse(hex, NumberStyles.HexNumber);
                return (int)(hex.Length == 6 ? argb | 0xff000000 : argb);
            }
            throw new Android.Content.Res.Resources.NotFoundException("Color resource ID #0x" + id.ToString("x"));
        }
    }
}
