// Stand-in for Android.Dialog (the MonoDroid.Dialog fork): sections and elements whose rows are real views.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Android.Dialog
{
    public abstract class Element
    {
        public string Caption { get; set; }

        protected Element(string caption)
        {
            Caption = caption;
        }

        // A new row view each time; the element keeps the state (value, checked).
        internal abstract View GetView(Context context);

        // A row tapped as a list item (ListView.ItemClick).
        internal virtual void Selected() { }

        // Tapping the row or any of its parts selects the element.
        internal View Tappable(View row, params View[] parts)
        {
            row.Click += (s, e) => Selected();
            foreach (View part in parts) part.Click += (s, e) => Selected();
            return row;
        }

        internal static LinearLayout Row(Context context, Orientation orientation)
        {
            return new LinearLayout(context) { Orientation = orientation };
        }

        internal static TextView Label(Context context, string text, float size)
        {
            var label = new TextView(context) { Text = text ?? "" };
            if (size > 0) label.TextSize = size;
            return label;
        }
    }

    public class Section : Element, IEnumerable<Element>
    {
        readonly List<Element> _elements = new List<Element>();

        public Section() : base(null) { }
        public Section(string caption) : base(caption) { }

        public int Count { get { return _elements.Count; } }
        public Element this[int index] { get { return _elements[index]; } }
        public void Add(Element element) { _elements.Add(element); }

        // The header row; a section without a caption has none.
        internal override View GetView(Context context)
        {
            return Label(context, Caption, 0);
        }

        public IEnumerator<Element> GetEnumerator() { return _elements.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _elements.GetEnumerator(); }
    }

    public class RootElement : IEnumerable<Section>
    {
        internal readonly List<Section> Sections = new List<Section>();

        public RootElement(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }
        public void Add(Section section) { Sections.Add(section); }
        public void Add(IEnumerable<Section> sections) { Sections.AddRange(sections); }

        public IEnumerator<Section> GetEnumerator() { return Sections.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Sections.GetEnumerator(); }
    }

    // A caption with an optional value (subtitle) under it; layoutId names the app's row layout, which this
    // stand-in builds in code.
    public class StringElement : Element
    {
        readonly int _layoutId;
        Color? _fontColor;

        public StringElement(string caption, int layoutId) : base(caption)
        {
            _layoutId = layoutId;
        }

        public string Value { get; set; }
        public float FontSize { get; set; }
        public Color FontColor { get { return _fontColor ?? Color.Black; } set { _fontColor = value; } }
        public bool bCenter { get; set; }
        public event EventHandler Click;

        internal override View GetView(Context context)
        {
            LinearLayout row = Row(context, Orientation.Vertical);
            TextView caption = Label(context, Caption, FontSize);
            if (_fontColor.HasValue) caption.SetTextColor(_fontColor.Value);
            if (bCenter) caption.Gravity = GravityFlags.Center;
            row.AddView(caption);
            if (Value == null) return Tappable(row, caption);
            TextView value = Label(context, Value, 0);
            row.AddView(value);
            return Tappable(row, caption, value);
        }

        internal override void Selected()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    // A caption and a text field; typing sets Value and raises Changed, setting Value updates the field.
    public class EntryElement : Element
    {
        readonly float _fontSize;
        string _value;
        EditText _entry;

        public EntryElement(string caption, string value, int fontSize) : base(caption)
        {
            _value = value ?? "";
            _fontSize = fontSize;
        }

        public string Hint { get; set; }
        public event EventHandler Changed;

        public string Value
        {
            get { return _value; }
            set
            {
                value = value ?? "";
                if (value == _value) return;
                _value = value;
                if (_entry != null && _entry.Text != value) _entry.Text = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override View GetView(Context context)
        {
            LinearLayout row = Row(context, Orientation.Horizontal);
            row.AddView(Label(context, Caption, _fontSize));
            var entry = new EditText(context) { Text = _value, Hint = Hint ?? "" };
            entry.TextSize = _fontSize;
            entry.TextChanged += (s, e) => { if (_entry == entry) Value = entry.Text; };
            _entry = entry;
            row.AddView(entry);
            return row;
        }
    }

    public class ButtonElement : Element
    {
        readonly EventHandler _click;

        public ButtonElement(string caption, EventHandler click) : base(caption)
        {
            _click = click;
        }

        internal override View GetView(Context context)
        {
            var button = new Button(context) { Text = Caption ?? "" };
            return Tappable(button);
        }

        internal override void Selected()
        {
            _click?.Invoke(this, EventArgs.Empty);
        }
    }

    // A check box; toggling it or setting Value raises Changed once per change. The drawable, when given,
    // is the row's background.
    public class CheckboxElement : Element
    {
        readonly int _resId;
        bool _value;
        CheckBox _box;

        public CheckboxElement(string caption, bool value) : this(caption, value, null, 0) { }

        public CheckboxElement(string caption, bool value, string group, int resId) : base(caption)
        {
            _value = value;
            _resId = resId;
        }

        public event EventHandler Changed;

        public bool Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                if (_box != null && _box.Checked != value) _box.Checked = value;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override View GetView(Context context)
        {
            var box = new CheckBox(context) { Text = Caption ?? "", Checked = _value };
            if (_resId != 0) box.SetBackgroundResource(_resId);
            box.CheckedChange += (s, e) => { if (_box == box) Value = e.IsChecked; };
            _box = box;
            return box;
        }

        internal override void Selected()
        {
            Value = !_value;
        }
    }

    // Shows the given image view at w x h (when both are above 0); tapping raises Click and Tapped.
    public class ImageElement : Element
    {
        readonly ImageView _view;
        readonly int _width, _height;

        public ImageElement(ImageView view, int w, int h, object tag) : base(null)
        {
            _view = view;
            _width = w;
            _height = h;
            Tag = tag;
        }

        public object Tag { get; set; }
        public event EventHandler Click;
        public event EventHandler Tapped;

        internal override View GetView(Context context)
        {
            return Tappable(Wrap(context, _view, _width, _height), _view);
        }

        internal static LinearLayout Wrap(Context context, ImageView view, int w, int h)
        {
            (view.Parent as ViewGroup)?.RemoveView(view);
            LinearLayout row = Row(context, Orientation.Horizontal);
            if (w > 0 && h > 0) view.LayoutParameters = new LinearLayout.LayoutParams(w, h);
            row.AddView(view);
            return row;
        }

        internal override void Selected()
        {
            Click?.Invoke(this, EventArgs.Empty);
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    // Shows the given image view at w x h; not tappable.
    public class ImageViewElement : Element
    {
        readonly ImageView _view;
        readonly int _width, _height;

        public ImageViewElement(ImageView view, int w, int h, object tag) : base(null)
        {
            _view = view;
            _width = w;
            _height = h;
        }

        internal override View GetView(Context context)
        {
            return ImageElement.Wrap(context, _view, _width, _height);
        }
    }

    // A picture beside two lines of text (TextTop large, TextBottom small); tapping raises Click.
    public class ImageStringElement : Element
    {
        readonly Bitmap _image;

        public ImageStringElement(Bitmap image, object tag) : base(null)
        {
            _image = image;
        }

        public float FontSizeLarge { get; set; }
        public float FontSizeSmall { get; set; }
        public string TextTop { get; set; }
        public string TextBottom { get; set; }
        public event EventHandler Click;

        internal override View GetView(Context context)
        {
            LinearLayout row = Row(context, Orientation.Horizontal);
            var picture = new ImageView(context);
            picture.SetImageBitmap(_image);
            row.AddView(picture);
            LinearLayout texts = Row(context, Orientation.Vertical);
            TextView top = Label(context, TextTop, FontSizeLarge);
            texts.AddView(top);
            row.AddView(texts);
            if (TextBottom == null) return Tappable(row, picture, top);
            TextView bottom = Label(context, TextBottom, FontSizeSmall);
            texts.AddView(bottom);
            return Tappable(row, picture, top, bottom);
        }

        internal override void Selected()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
