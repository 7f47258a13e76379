// Stand-in host side of Android's view system: the layout pass of a window, finding and clicking views by text, a text
// picture of a view tree, window positions, and drag and drop (StartDrag from the app, Drop from the test).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace AndroidStandIn
{
    public static class ViewTree
    {
        sealed class DragState
        {
            public ClipData Data;
            public Java.Lang.Object LocalState;
            public readonly List<View> Interested = new List<View>();
        }

        static readonly ConditionalWeakTable<View, Tuple<int, int, int>> laidOut = new ConditionalWeakTable<View, Tuple<int, int, int>>();
        static DragState drag;

        // The shadow of the last drag started, as the app's DragShadowBuilder drew it.
        public static Bitmap DragShadow { get; private set; }

        // Measures the root at exactly the window size and lays it out, unless nothing asked for layout since the last pass.
        public static void LayoutWindow(View root, int width, int height)
        {
            int version = View.LayoutVersion;
            if (laidOut.TryGetValue(root, out var last) && last.Item1 == version && last.Item2 == width && last.Item3 == height)
                return;
            laidOut.AddOrUpdate(root, Tuple.Create(version, width, height));
            root.Measure(View.Spec(width, View.Exactly), View.Spec(height, View.Exactly));
            root.Layout(0, 0, root.measuredW, root.measuredH);
        }

        // Where a window's root sits on the screen: an activity at 0,0, a dialog by its gravity and offsets, a popup where shown.
        internal static (int x, int y) OriginOf(View root)
        {
            if (root.ownerPopup != null)
                return (root.ownerPopup.X, root.ownerPopup.Y);
            if (root.ownerWindow == null || !root.ownerWindow.IsFloating)
                return (0, 0);
            var at = root.ownerWindow.Attributes;
            return Place(at.Gravity == GravityFlags.NoGravity ? GravityFlags.Center : at.Gravity, at.X, at.Y, root.Width, root.Height);
        }

        // A window of width x height placed on the screen by gravity, x and y being offsets from the edge or centre it keeps to.
        internal static (int x, int y) Place(GravityFlags gravity, int x, int y, int width, int height)
        {
            int sw = Host.ScreenWidth, sh = Host.ScreenHeight;
            if (width < 0) width = sw;
            if (height < 0) height = sh;
            int hg = (int)gravity & 7, vg = (int)gravity & 0x70;
            int left = hg == (int)GravityFlags.Left ? x : hg == (int)GravityFlags.Right ? sw - width - x
                : hg == (int)GravityFlags.FillHorizontal ? 0 : (sw - width) / 2 + x;
            int top = vg == (int)GravityFlags.Top ? y : vg == (int)GravityFlags.Bottom ? sh - height - y
                : vg == (int)GravityFlags.FillVertical ? 0 : (sh - height) / 2 + y;
            return (left, top);
        }

        // A shown view whose text or content description is text, topmost (last drawn) first.
        public static View FindByText(View root, string text)
        {
            if (root == null || root.Visibility != ViewStates.Visible)
                return null;
            if (root is ViewGroup g)
                for (int i = g.ChildCount - 1; i >= 0; i--)
                {
                    View found = FindByText(g.GetChildAt(i), text);
                    if (found != null)
                        return found;
                }
            return root.ContentDescription == text || root is TextView t && t.Text == text ? root : null;
        }

        // What a finger's tap does: the view or its nearest clickable ancestor is clicked; a view in a list row taps the row
        // through its list (row touch listeners, then the item or child click). False when nothing takes the tap.
        public static bool Click(View v)
        {
            for (View c = v; c != null; c = c.parent)
            {
                if (c.Clickable)
                {
                    if (!c.Enabled)
                        return false;
                    c.PerformClick();
                    return true;
                }
                if (c.parent is AbsListView list)
                {
                    int position = list.IndexOfChild(c);
                    if (!list.RowEnabled(position))
                        return false;
                    Touch(list, c, MotionEventActions.Down);
                    Touch(list, c, MotionEventActions.Up);
                    return true;
                }
            }
            return false;
        }

        // A press held for the long-press time on the view (or its list row), then released; runs the app until idle.
        public static void LongClick(View v)
        {
            View row = v, target = v;
            for (View c = v; c != null; c = c.parent)
                if (c.parent is AbsListView)
                {
                    row = c;
                    target = c.parent;
                    break;
                }
            Host.Post(() => Touch(target, row, MotionEventActions.Down));
            Host.Advance(View.LongPressTimeout);
            Host.Post(() => Touch(target, row, MotionEventActions.Up));
            Host.RunUntilIdle();
        }

        static void Touch(View target, View at, MotionEventActions action)
        {
            float x = at.Width / 2f, y = at.Height / 2f;
            if (at != target)
            {
                x += at.Left - target.ScrollX;
                y += at.Top - target.ScrollY;
            }
            target.DispatchTouchEvent(MotionEvent.Obtain(Host.Now, Host.Now, action, x, y, MetaKeyStates.None));
        }

        internal static void ClearFocusIn(View v)
        {
            v.ClearFocus();
            if (v is ViewGroup g)
                foreach (View c in g.children)
                    ClearFocusIn(c);
        }

        // One line per shown view that says something: texts, buttons, fields, check boxes, lists, seek bars, web pages.
        public static void Dump(View root, StringBuilder sb) => Dump(root, sb, 1);

        static void Dump(View v, StringBuilder sb, int depth)
        {
            if (v == null || v.Visibility != ViewStates.Visible)
                return;
            string line = Describe(v);
            if (line != null)
            {
                if (!v.Enabled) line += " (disabled)";
                sb.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }
            if (v is ViewGroup g && !(v is SearchView))
                foreach (View c in g.children.ToArray())
                    Dump(c, sb, depth);
        }

        static string Quote(string s) => "\"" + s + "\"";

        static string Describe(View v)
        {
            switch (v)
            {
                case CheckBox cb: return "CheckBox [" + (cb.Checked ? "x" : " ") + "] " + Quote(cb.Text);
                case Button b: return "Button " + (b.Text.Length > 0 ? Quote(b.Text) : b.ContentDescription != null ? Quote(b.ContentDescription) : "#" + b.Id);
                case EditText e: return "Field " + Quote(e.Text) + (string.IsNullOrEmpty(e.Hint) ? "" : " hint " + Quote(e.Hint));
                case TextView t: return t.Text.Length > 0 ? "Text " + Quote(t.Text) : null;
                case SearchView s: return "Search " + Quote(s.Query) + (string.IsNullOrEmpty(s.QueryHint) ? "" : " hint " + Quote(s.QueryHint));
                case SeekBar sk: return "SeekBar " + sk.Progress + "/" + sk.Max;
                case WebView w: return "WebView " + w.Url;
                case ExpandableListView x: return "ExpandableList (" + x.ChildCount + " rows)";
                case GridView gv: return "Grid (" + gv.ChildCount + " cells)";
                case ListView l: return "List (" + l.ChildCount + " rows)";
                default: return v.ContentDescription != null ? "View " + Quote(v.ContentDescription) : null;
            }
        }

        // ---- drag and drop ----
        static IEnumerable<View> Roots()
        {
            if (Host.Current?.Window != null)
                yield return Host.Current.Window.DecorView;
            foreach (var d in Host.Dialogs.ToArray())
                yield return d.Window.DecorView;
            foreach (var p in Host.Popups.ToArray())
                if (p.ContentView != null)
                    yield return p.ContentView;
        }

        static void Visit(View v, Action<View> action)
        {
            if (v.Visibility != ViewStates.Visible)
                return;
            action(v);
            if (v is ViewGroup g)
                foreach (View c in g.children.ToArray())
                    Visit(c, action);
        }

        // The shadow is drawn, then every shown view of every window gets Started; those answering true get the rest.
        internal static bool StartDrag(View source, ClipData data, View.DragShadowBuilder shadow, Java.Lang.Object localState)
        {
            if (drag != null)
                return false;
            View sv = shadow?.View;
            DragShadow = null;
            if (sv != null && sv.Width > 0 && sv.Height > 0)
            {
                DragShadow = Bitmap.CreateBitmap(sv.Width, sv.Height, Bitmap.Config.Argb8888);
                shadow.OnDrawShadow(new Canvas(DragShadow));
            }
            var state = new DragState { Data = data, LocalState = localState };
            drag = state;
            var started = new DragEvent(DragAction.Started, 0, 0, data, localState, false);
            foreach (View root in Roots().ToArray())
                Visit(root, v =>
                {
                    if (v.DispatchDragEvent(started))
                        state.Interested.Add(v);
                });
            return true;
        }

        // Drops the pending drag on target at (x, y) of its own coordinates: Entered, Location and Drop go to it when it took
        // part, then Ended (with the drop's result) to all that did; runs the app until idle. Returns the drop's result.
        public static bool Drop(View target, float x, float y)
        {
            bool result = false;
            Host.Post(() =>
            {
                DragState state = drag;
                if (state == null)
                    return;
                if (state.Interested.Contains(target))
                {
                    target.DispatchDragEvent(new DragEvent(DragAction.Entered, x, y, state.Data, state.LocalState, false));
                    target.DispatchDragEvent(new DragEvent(DragAction.Location, x, y, state.Data, state.LocalState, false));
                    result = target.DispatchDragEvent(new DragEvent(DragAction.Drop, x, y, state.Data, state.LocalState, false));
                }
                End(result);
            });
            Host.RunUntilIdle();
            return result;
        }

        static void End(bool result)
        {
            DragState state = drag;
            if (state == null)
                return;
            drag = null;
            var ended = new DragEvent(DragAction.Ended, 0, 0, state.Data, state.LocalState, result);
            foreach (View v in state.Interested)
                v.DispatchDragEvent(ended);
        }
    }
}
