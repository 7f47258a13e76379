// Stand-in for Android's android.widget.FrameLayout, LinearLayout and RelativeLayout (plain measuring and placing of children).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    /// <summary>
    /// These verbs lack Android's AlignBaseline and the start/end forms, so this stub cannot honor
    /// those rules.
    /// </summary>
    public enum LayoutRules
    {
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8,
        AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12,
        CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15
    }

    public class FrameLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public GravityFlags Gravity { get; set; }
        }

        public FrameLayout(Context context) : base(context) { }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        internal override void OnMeasure(int widthSpec, int heightSpec)
        {
            int w = 0, h = 0;
            foreach (var c in children)
            {
                if (c.Visibility == ViewStates.Gone)
                    continue;
                MeasureChildWithMargins(c, widthSpec, 0, heightSpec, 0);
                var m = Margins(c);
                w = Math.Max(w, c.measuredW + m.l + m.r);
                h = Math.Max(h, c.measuredH + m.t + m.b);
            }
            measuredW = Resolve(Math.Max(w + padL + padR, minW), widthSpec);
            measuredH = Resolve(Math.Max(h + padT + padB, minH), heightSpec);
            int ws = Spec(measuredW, Exactly), hs = Spec(measuredH, Exactly);
            foreach (var c in children)
                if (c.Visibility != ViewStates.Gone && (SpecMode(widthSpec) != Exactly || SpecMode(heightSpec) != Exactly)
                    && (c.LayoutParameters?.Width == ViewGroup.LayoutParams.MatchParent || c.LayoutParameters?.Height == ViewGroup.LayoutParams.MatchParent))
                    MeasureChildWithMargins(c, ws, 0, hs, 0);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var c in children)
            {
                if (c.Visibility == ViewStates.Gone)
                    continue;
                var g = (c.LayoutParameters as LayoutParams)?.Gravity ?? GravityFlags.NoGravity;
                var (x, y) = Place(g, c, padL, padT, r - l - padR, b - t - padB);
                c.Layout(x, y, x + c.measuredW, y + c.measuredH);
            }
        }

        // Position of a measured child inside the box (l, t, r, b) by its gravity and margins; top-left by default.
        internal static (int x, int y) Place(GravityFlags g, View c, int l, int t, int r, int b)
        {
            var m = Margins(c);
            int hg = (int)g & 7, vg = (int)g & 0x70;
            int x = hg == (int)GravityFlags.Right ? r - m.r - c.measuredW
                  : hg == (int)GravityFlags.CenterHorizontal ? l + (r - l - c.measuredW) / 2 + m.l - m.r
                  : l + m.l;
            int y = vg == (int)GravityFlags.Bottom ? b - m.b - c.measuredH
                  : vg == (int)GravityFlags.CenterVertical ? t + (b - t - c.measuredH) / 2 + m.t - m.b
                  : t + m.t;
            return (x, y);
        }
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }

        internal bool vertical;
        internal GravityFlags gravity;

        public Orientation Orientation
        {
            get => vertical ? Orientation.Vertical : Orientation.Horizontal;
            set { vertical = value == Orientation.Vertical; RequestLayout(); }
        }

        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
            => new LayoutParams(vertical ? ViewGroup.LayoutParams.MatchParent : ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        static int Main(View c, bool v) => v ? c.measuredH : c.measuredW;
        static int Cross(View c, bool v) => v ? c.measuredW : c.measuredH;

        // Stacks the children along the orientation; weighted children share what is left when the size is exact.
        internal override void OnMeasure(int widthSpec, int heightSpec)
        {
            bool v = vertical;
            int mainSpec = v ? heightSpec : widthSpec, crossSpec = v ? widthSpec : heightSpec;
            int total = 0, cross = 0;
            float weights = 0;
            var visible = children.FindAll(c => c.Visibility != ViewStates.Gone);
            foreach (var c in visible)
            {
                var lp = c.LayoutParameters as LayoutParams;
                float w = lp?.Weight ?? 0;
                weights += w;
                var m = Margins(c);
                int mm = v ? m.t + m.b : m.l + m.r;
                if (w > 0 && (v ? lp.Height : lp.Width) == 0 && SpecMode(mainSpec) == Exactly)
                {
                    total += mm;
                    continue;
                }
                if (v) MeasureChildWithMargins(c, widthSpec, 0, heightSpec, total);
                else MeasureChildWithMargins(c, widthSpec, total, heightSpec, 0);
                total += Main(c, v) + mm;
            }
            int pad = v ? padT + padB : padL + padR;
            int own = Resolve(Math.Max(total + pad, v ? minH : minW), mainSpec);
            int extra = own - total - pad;
            foreach (var c in visible)
            {
                var lp = c.LayoutParameters as LayoutParams;
                var m = Margins(c);
                if (lp != null && lp.Weight > 0 && weights > 0 && SpecMode(mainSpec) == Exactly)
                {
                    int zeroBased = (v ? lp.Height : lp.Width) == 0 ? 0 : Main(c, v);
                    int size = Math.Max(0, zeroBased + (int)(extra * lp.Weight / weights));
                    int crossUsed = v ? padL + padR + m.l + m.r : padT + padB + m.t + m.b;
                    int cs = ChildSpec(crossSpec, crossUsed, v ? lp.Width : lp.Height);
                    if (v) c.Measure(cs, Spec(size, Exactly)); else c.Measure(Spec(size, Exactly), cs);
                }
                cross = Math.Max(cross, Cross(c, v) + (v ? m.l + m.r : m.t + m.b));
            }
            int ownCross = Resolve(Math.Max(cross + (v ? padL + padR : padT + padB), v ? minW : minH), crossSpec);
            measuredW = v ? ownCross : own;
            measuredH = v ? own : ownCross;
            if (SpecMode(crossSpec) != Exactly)
                foreach (var c in visible)
                {
                    var lp = c.LayoutParameters;
                    if ((v ? lp?.Width : lp?.Height) != ViewGroup.LayoutParams.MatchParent)
                        continue;
                    var m = Margins(c);
                    if (v) c.Measure(Spec(ownCross - padL - padR - m.l - m.r, Exactly), Spec(c.measuredH, Exactly));
                    else c.Measure(Spec(c.measuredW, Exactly), Spec(ownCross - padT - padB - m.t - m.b, Exactly));
                }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Gravity along the orientation is not applied here: children always start right after
            // the leading padding, whereas Android shifts the whole stack for bottom, right or
            // center gravity.
            int pos = vertical ? padT : padL;
            foreach (var c in children)
            {
                if (c.Visibility == ViewStates.Gone)
                    continue;
                var m = Margins(c);
                var lg = (c.LayoutParameters as LayoutParams)?.Gravity ?? GravityFlags.NoGravity;
                if (lg == GravityFlags.NoGravity)
                    lg = gravity;
                if (vertical)
                {
                    int x = FrameLayout.Place(lg & GravityFlags.FillHorizontal, c, padL, 0, r - l - padR, 0).x;
                    pos += m.t;
                    c.Layout(x, pos, x + c.measuredW, pos + c.measuredH);
                    pos += c.measuredH + m.b;
                }
                else
                {
                    int y = FrameLayout.Place(lg & GravityFlags.FillVertical, c, 0, padT, 0, b - t - padB).y;
                    pos += m.l;
                    c.Layout(pos, y, pos + c.measuredW, y + c.measuredH);
                    pos += c.measuredW + m.r;
                }
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            internal readonly int[] rules = new int[16];
            public LayoutParams(int width, int height) : base(width, height) { }
            public void AddRule(LayoutRules verb) => rules[(int)verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => rules[(int)verb] = subject;
        }

        readonly Dictionary<View, (int l, int t, int r, int b)> frames = new Dictionary<View, (int, int, int, int)>();

        public RelativeLayout(Context context) : base(context) { }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        internal override void OnMeasure(int widthSpec, int heightSpec)
        {
            int big = 1 << 20;
            int bw = SpecMode(widthSpec) == Unspecified ? big : SpecSize(widthSpec);
            int bh = SpecMode(heightSpec) == Unspecified ? big : SpecSize(heightSpec);
            var (cw, ch) = Arrange(bw, bh);
            measuredW = SpecMode(widthSpec) == Exactly ? SpecSize(widthSpec) : Resolve(Math.Max(cw + padR, minW), widthSpec);
            measuredH = SpecMode(heightSpec) == Exactly ? SpecSize(heightSpec) : Resolve(Math.Max(ch + padB, minH), heightSpec);
            if (measuredW != bw || measuredH != bh)
                Arrange(measuredW, measuredH);
        }

        // Places every child by its rules inside a box of width w and height h, anchors first; returns the extent used.
        (int w, int h) Arrange(int w, int h)
        {
            frames.Clear();
            var pending = children.FindAll(c => c.Visibility != ViewStates.Gone);
            int maxR = 0, maxB = 0;
            while (pending.Count > 0)
            {
                // When no pending child has all its anchors placed, as with a cycle of anchors,
                // this stub takes the first pending child anyway, whereas Android rejects circular
                // dependencies with IllegalStateException.
                var ready = pending.Find(c => AnchorsDone(c)) ?? pending[0];
                pending.Remove(ready);
                var f = Place(ready, w, h);
                frames[ready] = f;
                var m = Margins(ready);
                maxR = Math.Max(maxR, f.r + m.r);
                maxB = Math.Max(maxB, f.b + m.b);
            }
            return (maxR, maxB);
        }

        static readonly LayoutRules[] Anchored = { LayoutRules.LeftOf, LayoutRules.RightOf, LayoutRules.Above, LayoutRules.Below,
            LayoutRules.AlignLeft, LayoutRules.AlignTop, LayoutRules.AlignRight, LayoutRules.AlignBottom };

        bool AnchorsDone(View c)
        {
            if (!(c.LayoutParameters is LayoutParams lp))
                return true;
            foreach (var r in Anchored)
            {
                var a = Anchor(lp, r);
                if (a != null && !frames.ContainsKey(a))
                    return false;
            }
            return true;
        }

        View Anchor(LayoutParams lp, LayoutRules r)
        {
            int id = lp.rules[(int)r];
            if (id <= 0)
                return null;
            // A Gone anchor gives null here, so its rule is dropped, whereas Android follows the
            // Gone view's own rule for the same relation on to the next visible view.
            return children.Find(c => c.Id == id && c.Visibility != ViewStates.Gone);
        }

        (int l, int t, int r, int b) Place(View c, int w, int h)
        {
            var lp = c.LayoutParameters as LayoutParams ?? new LayoutParams(c.LayoutParameters?.Width ?? -2, c.LayoutParameters?.Height ?? -2);
            var m = Margins(c);
            var (x0, x1) = Axis(lp, m.l, m.r, padL, w - padR, LayoutRules.RightOf, LayoutRules.LeftOf, LayoutRules.AlignLeft, LayoutRules.AlignRight,
                LayoutRules.AlignParentLeft, LayoutRules.AlignParentRight, true);
            var (y0, y1) = Axis(lp, m.t, m.b, padT, h - padB, LayoutRules.Below, LayoutRules.Above, LayoutRules.AlignTop, LayoutRules.AlignBottom,
                LayoutRules.AlignParentTop, LayoutRules.AlignParentBottom, false);
            c.Measure(SizeSpec(x0, x1, lp.Width, padL + m.l, w - padR - m.r), SizeSpec(y0, y1, lp.Height, padT + m.t, h - padB - m.b));
            bool centerH = lp.rules[(int)LayoutRules.CenterInParent] != 0 || lp.rules[(int)LayoutRules.CenterHorizontal] != 0;
            bool centerV = lp.rules[(int)LayoutRules.CenterInParent] != 0 || lp.rules[(int)LayoutRules.CenterVertical] != 0;
            int l = Start(x0, x1, c.measuredW, centerH, padL + m.l, w, padL, padR);
            int t = Start(y0, y1, c.measuredH, centerV, padT + m.t, h, padT, padB);
            return (l, t, l + c.measuredW, t + c.measuredH);
        }

        static int Start(int s, int e, int size, bool center, int origin, int box, int padS, int padE)
        {
            if (s != int.MinValue) return s;
            if (e != int.MinValue) return e - size;
            if (center) return padS + (box - padS - padE - size) / 2;
            return origin;
        }

        static int SizeSpec(int s, int e, int dim, int min, int max)
        {
            if (dim >= 0) return Spec(dim, Exactly);
            if (s != int.MinValue && e != int.MinValue) return Spec(e - s, Exactly);
            int from = s != int.MinValue ? s : min, to = e != int.MinValue ? e : max;
            if (dim == ViewGroup.LayoutParams.MatchParent) return Spec(to - from, Exactly);
            return Spec(to - from, AtMost);
        }

        // Start and end edge of a child on one axis from its rules (int.MinValue where no rule fixes an edge).
        (int s, int e) Axis(LayoutParams lp, int ms, int me, int boxS, int boxE, LayoutRules after, LayoutRules before,
            LayoutRules alignS, LayoutRules alignE, LayoutRules parentS, LayoutRules parentE, bool horizontal)
        {
            int s = int.MinValue, e = int.MinValue;
            View a;
            if ((a = Anchor(lp, before)) != null) e = Edge(a, !horizontal, true) - AnchorMargin(a, horizontal, true) - me;
            if ((a = Anchor(lp, after)) != null) s = Edge(a, !horizontal, false) + AnchorMargin(a, horizontal, false) + ms;
            if ((a = Anchor(lp, alignS)) != null) s = Edge(a, !horizontal, true) + ms;
            if ((a = Anchor(lp, alignE)) != null) e = Edge(a, !horizontal, false) - me;
            if (lp.rules[(int)parentS] != 0) s = boxS + ms;
            if (lp.rules[(int)parentE] != 0) e = boxE - me;
            return (s, e);
        }

        int Edge(View a, bool vertical, bool start)
        {
            var f = frames[a];
            return vertical ? (start ? f.t : f.b) : (start ? f.l : f.r);
        }

        static int AnchorMargin(View a, bool horizontal, bool start)
        {
            var m = Margins(a);
            return horizontal ? (start ? m.l : m.r) : (start ? m.t : m.b);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var c in children)
                if (c.Visibility != ViewStates.Gone && frames.TryGetValue(c, out var f))
                    c.Layout(f.l, f.t, f.r, f.b);
        }
    }
}
