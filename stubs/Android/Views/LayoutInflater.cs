// Stand-in for Android's android.view.LayoutInflater: builds views from the app's Resources/layout/<name>.xml (and the
// framework's simple list item) with the attributes the layouts use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Webkit;
using Android.Widget;
using AndroidStandIn;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, XElement> layouts = new Dictionary<string, XElement>();
        static Dictionary<string, string> strings;

        static readonly Dictionary<string, Func<Context, View>> kinds = new Dictionary<string, Func<Context, View>>
        {
            ["View"] = c => new View(c), ["FrameLayout"] = c => new FrameLayout(c), ["LinearLayout"] = c => new LinearLayout(c),
            ["RelativeLayout"] = c => new RelativeLayout(c), ["TextView"] = c => new TextView(c), ["EditText"] = c => new EditText(c),
            ["Button"] = c => new Button(c), ["CheckBox"] = c => new CheckBox(c), ["ImageView"] = c => new ImageView(c),
            ["ListView"] = c => new ListView(c), ["GridView"] = c => new GridView(c), ["ExpandableListView"] = c => new ExpandableListView(c),
            ["SearchView"] = c => new SearchView(c), ["SeekBar"] = c => new SeekBar(c), ["WebView"] = c => new WebView(c),
        };

        LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Create(Layout(resource), root);
            if (root != null && attachToRoot)
            {
                root.AddView(view, view.LayoutParameters);
                return root;
            }
            return view;
        }

        static XElement Layout(int resource)
        {
            if (resource == Android.Resource.Layout.SimpleListItem1)
                return XElement.Parse("<TextView xmlns:android='" + A + "' android:id='@android:id/text1' android:layout_width='match_parent'"
                    + " android:layout_height='wrap_content' android:minHeight='48dp' android:paddingLeft='16dp' android:paddingRight='16dp'"
                    + " android:textSize='18sp' android:gravity='center_vertical'/>");
            string name = AppResources.NameOf("Layout", resource)
                ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            lock (layouts)
            {
                if (layouts.TryGetValue(name, out var cached))
                    return cached;
                string dir = System.IO.Path.Combine(AppResources.Dir, "layout");
                string file = Directory.Exists(dir)
                    ? Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(System.IO.Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                    : null;
                if (file == null)
                    throw new Android.Content.Res.Resources.NotFoundException("File res/layout/" + name + ".xml from xml type layout resource ID #0x" + resource.ToString("x"));
                return layouts[name] = XDocument.Load(file).Root;
            }
        }

        View Create(XElement e, ViewGroup parent)
        {
            string kind = e.Name.LocalName;
            if (!kinds.TryGetValue(kind.Substring(kind.LastIndexOf('.') + 1), out var make))
                throw new InvalidOperationException("Binary XML file: Error inflating class " + kind);
            View v = make(Context);
            Apply(v, e);
            if (parent != null)
                v.LayoutParameters = Params(parent, e);
            if (v is ViewGroup group)
                foreach (XElement child in e.Elements())
                {
                    View c = Create(child, group);
                    group.AddView(c, c.LayoutParameters);
                }
            return v;
        }

        static string Attr(XElement e, string name) => (string)e.Attribute(A + name);
        static bool Flag(XElement e, string name) => Attr(e, name) == "true";

        static void Apply(View v, XElement e)
        {
            string s;
            if ((s = Attr(e, "id")) != null) v.Id = IdOf(s);
            if ((s = Attr(e, "visibility")) != null) v.Visibility = s == "gone" ? ViewStates.Gone : s == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if ((s = Attr(e, "enabled")) != null) v.Enabled = s == "true";
            if ((s = Attr(e, "clickable")) != null) v.Clickable = s == "true";
            if ((s = Attr(e, "focusable")) != null) v.Focusable = s == "true";
            if ((s = Attr(e, "alpha")) != null) v.Alpha = float.Parse(s, CultureInfo.InvariantCulture);
            if ((s = Attr(e, "contentDescription")) != null) v.ContentDescription = Text(s);
            if ((s = Attr(e, "background")) != null) v.SetBackgroundDrawable(DrawableOf(s));
            if ((s = Attr(e, "minWidth")) != null) v.minW = Dimension(s);
            if ((s = Attr(e, "minHeight")) != null) v.minH = Dimension(s);
            int pad = Attr(e, "padding") is string p ? Dimension(p) : -1;
            v.padL = Side(e, pad, v.padL, "paddingLeft", "paddingStart", "paddingHorizontal");
            v.padR = Side(e, pad, v.padR, "paddingRight", "paddingEnd", "paddingHorizontal");
            v.padT = Side(e, pad, v.padT, "paddingTop", "paddingVertical");
            v.padB = Side(e, pad, v.padB, "paddingBottom", "paddingVertical");
            switch (v)
            {
                case TextView t:
                    if ((s = Attr(e, "text")) != null) t.Text = Text(s);
                    if ((s = Attr(e, "hint")) != null) t.Hint = Text(s);
                    if ((s = Attr(e, "textSize")) != null) t.TextSize = Dimension(s) / Host.Density;
                    if ((s = Attr(e, "textColor")) != null) t.SetTextColor(ColorOf(s));
                    if ((s = Attr(e, "gravity")) != null) t.Gravity = Gravity(s);
                    if (t is CompoundButton cb && Flag(e, "checked")) cb.Checked = true;
                    break;
                case ImageView i:
                    if ((s = Attr(e, "src")) != null) i.SetImageDrawable(DrawableOf(s));
                    if ((s = Attr(e, "scaleType")) != null) i.SetScaleType(ScaleTypeOf(s));
                    if (Flag(e, "adjustViewBounds")) i.SetAdjustViewBounds(true);
                    break;
                case SearchView sv:
                    if ((s = Attr(e, "queryHint")) != null) sv.SetQueryHint(Text(s));
                    break;
                case LinearLayout l:
                    l.Orientation = Attr(e, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                    if ((s = Attr(e, "gravity")) != null) l.gravity = Gravity(s);
                    break;
                case GridView g:
                    if ((s = Attr(e, "numColumns")) != null) g.numColumns = s == "auto_fit" ? -1 : int.Parse(s, CultureInfo.InvariantCulture);
                    if ((s = Attr(e, "columnWidth")) != null) g.columnWidth = Dimension(s);
                    break;
                case SeekBar sb:
                    if ((s = Attr(e, "max")) != null) sb.Max = int.Parse(s, CultureInfo.InvariantCulture);
                    if ((s = Attr(e, "progress")) != null) sb.Progress = int.Parse(s, CultureInfo.InvariantCulture);
                    break;
            }
        }

        static int Side(XElement e, int all, int current, params string[] names)
        {
            foreach (string n in names)
                if (Attr(e, n) is string s)
                    return Dimension(s);
            return all >= 0 ? all : current;
        }

        static readonly (string attr, LayoutRules rule)[] Anchors =
        {
            ("layout_toLeftOf", LayoutRules.LeftOf), ("layout_toRightOf", LayoutRules.RightOf), ("layout_above", LayoutRules.Above),
            ("layout_below", LayoutRules.Below), ("layout_alignLeft", LayoutRules.AlignLeft), ("layout_alignTop", LayoutRules.AlignTop),
            ("layout_alignRight", LayoutRules.AlignRight), ("layout_alignBottom", LayoutRules.AlignBottom),
        };

        static readonly (string attr, LayoutRules rule)[] Verbs =
        {
            ("layout_alignParentLeft", LayoutRules.AlignParentLeft), ("layout_alignParentStart", LayoutRules.AlignParentLeft),
            ("layout_alignParentTop", LayoutRules.AlignParentTop), ("layout_alignParentRight", LayoutRules.AlignParentRight),
            ("layout_alignParentEnd", LayoutRules.AlignParentRight), ("layout_alignParentBottom", LayoutRules.AlignParentBottom),
            ("layout_centerInParent", LayoutRules.CenterInParent), ("layout_centerHorizontal", LayoutRules.CenterHorizontal),
            ("layout_centerVertical", LayoutRules.CenterVertical),
        };

        // The layout params the parent's kind makes from the child's layout_* attributes.
        static ViewGroup.LayoutParams Params(ViewGroup parent, XElement e)
        {
            int w = Attr(e, "layout_width") is string ws ? Dimension(ws) : ViewGroup.LayoutParams.WrapContent;
            int h = Attr(e, "layout_height") is string hs ? Dimension(hs) : ViewGroup.LayoutParams.WrapContent;
            string s;
            ViewGroup.LayoutParams lp;
            switch (parent)
            {
                case RelativeLayout _:
                    var rl = new RelativeLayout.LayoutParams(w, h);
                    foreach (var (attr, rule) in Anchors)
                        if ((s = Attr(e, attr)) != null) rl.AddRule(rule, IdOf(s));
                    foreach (var (attr, rule) in Verbs)
                        if (Flag(e, attr)) rl.AddRule(rule);
                    lp = rl;
                    break;
                case LinearLayout _:
                    var ll = new LinearLayout.LayoutParams(w, h);
                    if ((s = Attr(e, "layout_weight")) != null) ll.Weight = float.Parse(s, CultureInfo.InvariantCulture);
                    if ((s = Attr(e, "layout_gravity")) != null) ll.Gravity = Gravity(s);
                    lp = ll;
                    break;
                case FrameLayout _:
                    var fl = new FrameLayout.LayoutParams(w, h);
                    if ((s = Attr(e, "layout_gravity")) != null) fl.Gravity = Gravity(s);
                    lp = fl;
                    break;
                case AbsListView _:
                    return new ViewGroup.LayoutParams(w, h);
                default:
                    lp = new ViewGroup.MarginLayoutParams(w, h);
                    break;
            }
            var m = (ViewGroup.MarginLayoutParams)lp;
            int all = Attr(e, "layout_margin") is string ms ? Dimension(ms) : 0;
            m.SetMargins(Side(e, all, all, "layout_marginLeft", "layout_marginStart", "layout_marginHorizontal"),
                         Side(e, all, all, "layout_marginTop", "layout_marginVertical"),
                         Side(e, all, all, "layout_marginRight", "layout_marginEnd", "layout_marginHorizontal"),
                         Side(e, all, all, "layout_marginBottom", "layout_marginVertical"));
            return lp;
        }

        // "@+id/x", "@id/x" (the app's ids) or "@android:id/x" (the framework's, by field name).
        static int IdOf(string s)
        {
            string name = s.Substring(s.IndexOf('/') + 1);
            if (!s.StartsWith("@android:"))
                return AppResources.IdOf("Id", name);
            var f = typeof(Android.Resource.Id).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(x => string.Equals(x.Name, name.Replace("_", ""), StringComparison.OrdinalIgnoreCase));
            return f == null ? 0 : (int)f.GetValue(null);
        }

        // A dimension in pixels: match_parent, wrap_content, or a number of dp, dip, sp or px.
        internal static int Dimension(string s)
        {
            if (s == "match_parent" || s == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            if (s == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            string unit = new string(s.SkipWhile(ch => char.IsDigit(ch) || ch == '.' || ch == '-').ToArray());
            float value = float.Parse(s.Substring(0, s.Length - unit.Length), CultureInfo.InvariantCulture);
            float px = unit == "px" || unit == "" ? value : value * Host.Density;
            int size = (int)(px + (px >= 0 ? 0.5f : -0.5f));
            return size == 0 && value != 0 ? (value > 0 ? 1 : -1) : size;
        }

        static string Text(string s)
        {
            if (!s.StartsWith("@string/"))
                return s;
            if (strings == null)
            {
                var map = new Dictionary<string, string>();
                string dir = System.IO.Path.Combine(AppResources.Dir, "values");
                if (Directory.Exists(dir))
                    foreach (string file in Directory.GetFiles(dir, "*.xml"))
                        foreach (XElement str in XDocument.Load(file).Descendants("string"))
                            map[(string)str.Attribute("name")] = str.Value;
                strings = map;
            }
            return strings.TryGetValue(s.Substring(8), out string v) ? v : s;
        }

        static Color ColorOf(string s)
        {
            if (s.StartsWith("@color/")) return new Color(AppResources.ColorOf(AppResources.IdOf("Color", s.Substring(7))));
            if (s == "@android:color/transparent") return Color.Transparent;
            if (s == "@android:color/white") return Color.White;
            if (s == "@android:color/black") return Color.Black;
            string hex = s.TrimStart('#');
            if (hex.Length <= 4) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
            uint argb = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color((int)(hex.Length == 6 ? argb | 0xff000000 : argb));
        }

        static Drawable DrawableOf(string s)
        {
            if (s.StartsWith("@drawable/")) return DrawableLoader.Load(AppResources.IdOf("Drawable", s.Substring(10)));
            if (s.StartsWith("@mipmap/")) return DrawableLoader.Load(AppResources.IdOf("Mipmap", s.Substring(8)));
            return new ColorDrawable(ColorOf(s));
        }

        static GravityFlags Gravity(string s)
        {
            GravityFlags g = GravityFlags.NoGravity;
            foreach (string part in s.Split('|'))
                switch (part.Trim())
                {
                    case "left": case "start": g |= GravityFlags.Left; break;
                    case "right": case "end": g |= GravityFlags.Right; break;
                    case "top": g |= GravityFlags.Top; break;
                    case "bottom": g |= GravityFlags.Bottom; break;
                    case "center": g |= GravityFlags.Center; break;
                    case "center_vertical": g |= GravityFlags.CenterVertical; break;
                    case "center_horizontal": g |= GravityFlags.CenterHorizontal; break;
                    case "fill": g |= GravityFlags.Fill; break;
                    case "fill_horizontal": g |= GravityFlags.FillHorizontal; break;
                    case "fill_vertical": g |= GravityFlags.FillVertical; break;
                }
            return g;
        }

        static ImageView.ScaleType ScaleTypeOf(string s)
        {
            switch (s)
            {
                case "fitXY": return ImageView.ScaleType.FitXy;
                case "fitStart": return ImageView.ScaleType.FitStart;
                case "fitEnd": return ImageView.ScaleType.FitEnd;
                case "center": return ImageView.ScaleType.Center;
                case "centerCrop": return ImageView.ScaleType.CenterCrop;
                case "centerInside": return ImageView.ScaleType.CenterInside;
                case "matrix": return ImageView.ScaleType.Matrix;
                default: return ImageView.ScaleType.FitCenter;
            }
        }
    }
}
