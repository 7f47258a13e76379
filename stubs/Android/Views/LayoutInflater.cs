// Stand-in for Android's android.view.LayoutInflater: builds views from the app's Resources/layout/<name>.xml (and the
// framework's simple list item) with the view kinds and attributes those use: id, layout_width/height, layout_marginLeft,
// layout_weight, orientation, textSize, gravity, minHeight, paddingLeft/Right, src (@drawable), scaleType, numColumns
// and columnWidth.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using AndroidStandIn;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, XElement> layouts = new Dictionary<string, XElement>();

        static readonly Dictionary<string, Func<Context, View>> kinds = new Dictionary<string, Func<Context, View>>
        {
            ["FrameLayout"] = c => new FrameLayout(c), ["LinearLayout"] = c => new LinearLayout(c), ["RelativeLayout"] = c => new RelativeLayout(c),
            ["TextView"] = c => new TextView(c), ["Button"] = c => new Button(c), ["ImageView"] = c => new ImageView(c),
            ["GridView"] = c => new GridView(c), ["ExpandableListView"] = c => new ExpandableListView(c), ["SearchView"] = c => new SearchView(c),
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
            // Only the view kinds listed in kinds can be inflated, matched by the part of the tag
            // after its last dot. Any other tag throws InvalidOperationException here, whereas
            // Android instantiates any View class the tag names and throws InflateException when
            // that fails.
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

        /// <summary>
        /// Only the attributes read below take effect in this stub; others, such as text,
        /// background, visibility or top and bottom padding, are ignored, unlike Android, which
        /// applies them.
        /// </summary>
        static void Apply(View v, XElement e)
        {
            string s;
            if ((s = Attr(e, "id")) != null) v.Id = IdOf(s);
            if ((s = Attr(e, "minHeight")) != null) v.minH = Dimension(s);
            if ((s = Attr(e, "paddingLeft")) != null) v.padL = Dimension(s);
            if ((s = Attr(e, "paddingRight")) != null) v.padR = Dimension(s);
            switch (v)
            {
                case TextView t:
                    if ((s = Attr(e, "textSize")) != null) t.TextSize = Dimension(s) / Host.Density;
                    if ((s = Attr(e, "gravity")) != null) t.Gravity = Gravity(s);
                    break;
                case ImageView i:
                    if ((s = Attr(e, "src")) != null) i.SetImageDrawable(DrawableOf(s));
                    if ((s = Attr(e, "scaleType")) != null) i.SetScaleType(ScaleTypeOf(s));
                    break;
                case LinearLayout l:
                    l.Orientation = Attr(e, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                    break;
                case GridView g:
                    if ((s = Attr(e, "numColumns")) != null) g.numColumns = s == "auto_fit" ? -1 : int.Parse(s, CultureInfo.InvariantCulture);
                    if ((s = Attr(e, "columnWidth")) != null) g.columnWidth = Dimension(s);
                    break;
            }
        }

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
                    lp = new RelativeLayout.LayoutParams(w, h);
                    break;
                case LinearLayout _:
                    var ll = new LinearLayout.LayoutParams(w, h);
                    if ((s = Attr(e, "layout_weight")) != null) ll.Weight = float.Parse(s, CultureInfo.InvariantCulture);
                    lp = ll;
                    break;
                case FrameLayout _:
                    lp = new FrameLayout.LayoutParams(w, h);
                    break;
                case AbsListView _:
                    return new ViewGroup.LayoutParams(w, h);
                default:
                    lp = new ViewGroup.MarginLayoutParams(w, h);
                    break;
            }
            // Of the margins only layout_marginLeft is read here; the other margins,
            // layout_gravity and RelativeLayout rules such as layout_below are ignored, unlike
            // Android.
            if ((s = Attr(e, "layout_marginLeft")) != null) ((ViewGroup.MarginLayoutParams)lp).LeftMargin = Dimension(s);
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
            // Every unit other than px, including sp, pt, in and mm, is multiplied by Host.Density
            // here, whereas Android scales sp by the font-scaled density and pt, in and mm by the
            // screen's physical density.
            float px = unit == "px" || unit == "" ? value : value * Host.Density;
            int size = (int)(px + (px >= 0 ? 0.5f : -0.5f));
            return size == 0 && value != 0 ? (value > 0 ? 1 : -1) : size;
        }

        static Drawable DrawableOf(string s) => DrawableLoader.Load(AppResources.IdOf("Drawable", s.Substring(10)));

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
