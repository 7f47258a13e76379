// Stand-in for Android's android.widget.TextView, EditText, Button, CompoundButton and CheckBox (text kept, size estimated).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidStandIn;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        string text = "";
        float textSizePx;
        int fixedW = -1, fixedH = -1;

        public TextView(Context context) : base(context) { textSizePx = 14 * Host.Density; }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => text;
            set
            {
                string old = text;
                text = value ?? "";
                // Setting the same text again returns without raising TextChanged. Android's
                // setText notifies text watchers even when the new text equals the old.
                if (old == text)
                    return;
                RequestLayout();
                Invalidate();
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, old.Length, text.Length));
            }
        }

        /// <summary>
        /// The buffer type is ignored and the text is always kept as a plain string. Android builds
        /// a Spannable or Editable buffer on request.
        /// </summary>
        public void SetText(string text, BufferType type) => Text = text;

        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Left;
        public Typeface Typeface { get; set; }
        internal Color TextColor = Color.Black;

        // Read in pixels, set in scaled points, as Android's getTextSize/setTextSize.
        public float TextSize
        {
            get => textSizePx;
            // The font-scale setting plays no part here, since only Host.Density multiplies the
            // value. Android scales scaled points by the user's font size as well.
            set { textSizePx = value * Host.Density; RequestLayout(); }
        }

        public void SetTextColor(Color color)
        {
            TextColor = color;
            Invalidate();
        }

        /// <summary>
        /// The style is ignored and only the typeface is kept. Android applies the bold or italic
        /// style, faking it when the typeface lacks it.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        public void SetWidth(int pixels) { fixedW = pixels; RequestLayout(); }
        public void SetHeight(int pixels) { fixedH = pixels; RequestLayout(); }

        internal override void OnMeasure(int widthSpec, int heightSpec)
        {
            base.OnMeasure(widthSpec, heightSpec);
            if (fixedW >= 0) measuredW = Resolve(fixedW, widthSpec);
            if (fixedH >= 0) measuredH = Resolve(fixedH, heightSpec);
        }

        // Text measured at about half an em a character and 1.2 em a line, wrapped to the width offered.
        internal override (int w, int h) ContentSize(int widthSpec, int heightSpec)
        {
            string shown = text.Length > 0 ? text : Hint ?? "";
            float charW = textSizePx * 0.5f, lineH = textSizePx * 1.2f;
            float avail = SpecMode(widthSpec) == Unspecified ? float.MaxValue : Math.Max(charW, SpecSize(widthSpec) - padL - padR);
            if (fixedW >= 0)
                avail = Math.Max(charW, fixedW - padL - padR);
            float widest = 0;
            int lines = 0;
            foreach (string line in shown.Split('\n'))
            {
                float w = line.Length * charW;
                int wraps = Math.Max(1, (int)Math.Ceiling(w / avail));
                lines += wraps;
                widest = Math.Max(widest, Math.Min(w, avail));
            }
            return ((int)Math.Ceiling(widest), (int)Math.Ceiling(lines * lineH));
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = FocusableInTouchMode = true;
            Clickable = true;
            float d = Host.Density;
            padL = padR = (int)(4 * d);
            padT = padB = (int)(8 * d);
            minH = (int)(48 * d);
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Focusable = true;
            Clickable = true;
            Gravity = GravityFlags.Center;
            float d = Host.Density;
            padL = padR = (int)(16 * d);
            padT = padB = (int)(8 * d);
            minW = (int)(64 * d);
            minH = (int)(48 * d);
        }
    }

    public abstract class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        bool isChecked;

        protected CompoundButton(Context context) : base(context) { Gravity = GravityFlags.CenterVertical | GravityFlags.Left; }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                Invalidate();
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { padL = (int)(32 * Host.Density); }
    }
}
