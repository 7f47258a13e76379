// Stand-in for Android's android.widget.AdapterView, AbsListView, ListView, GridView and ExpandableListView: every row is made
// by the adapter as a real child view (no recycling); taps, long presses and drags on the list give item clicks and scroll states.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent; View = view; Position = position; Id = id;
            }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled; Parent = parent; View = view; Position = position; Id = id;
            }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        EventHandler<ItemLongClickEventArgs> itemLongClick;

        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick
        {
            add { itemLongClick += value; LongClickable = true; }
            remove { itemLongClick -= value; }
        }

        /// <summary>
        /// Only the handler is raised here; Android's performItemClick also plays the click sound
        /// and sends an accessibility event before it returns true.
        /// </summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        internal bool PerformItemLongClick(View view, int position, long id)
        {
            if (itemLongClick == null)
                return false;
            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            itemLongClick(this, args);
            return args.Handled;
        }

        public int FirstVisiblePosition
        {
            get
            {
                for (int i = 0; i < children.Count; i++)
                    if (children[i].Bottom > ScrollY)
                        return i;
                return 0;
            }
        }

        public int LastVisiblePosition
        {
            get
            {
                for (int i = children.Count - 1; i >= 0; i--)
                    if (children[i].Top < ScrollY + Height)
                        return i;
                return -1;
            }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        public abstract T Adapter { get; set; }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
            public AbsListView View { get; }
            public ScrollState ScrollState { get; }
        }

        sealed class Observer : DataSetObserver
        {
            readonly AbsListView list;
            public Observer(AbsListView list) { this.list = list; }
            public override void OnChanged() => list.InvalidateViews();
        }

        internal readonly DataSetObserver observer;
        IListAdapter adapter;
        bool dataChanged = true;
        int[] rowTypes = new int[0];
        internal int columns = 1;
        int contentHeight;
        ScrollState scrollState = ScrollState.Idle;
        float downY, lastY, lastDy;
        int motionPosition = -1, touchToken;
        bool scrolling, longPressFired;

        protected AbsListView(Context context) : base(context) { observer = new Observer(this); }

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
        public bool FastScrollEnabled { get; set; }
        public bool SmoothScrollbarEnabled { get; set; } = true;
        public Color CacheColorHint { get; set; }
        internal bool DrawSelectorOnTop;

        public void SetDrawSelectorOnTop(bool onTop) => DrawSelectorOnTop = onTop;

        // Only a RemoteViews adapter defers; others have nothing pending.
        public void DeferNotifyDataSetChanged() { }

        public override IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.UnregisterDataSetObserver(observer);
                adapter = value;
                adapter?.RegisterDataSetObserver(observer);
                ScrollTo(0, 0);
                InvalidateViews();
            }
        }

        public void InvalidateViews()
        {
            dataChanged = true;
            RequestLayout();
            Invalidate();
        }

        // ---- the rows: what the adapter offers at a flat position ----
        internal virtual int RowCount => adapter?.Count ?? 0;
        internal virtual int RowType(int position) => adapter.GetItemViewType(position);
        internal virtual View MakeRow(int position, View convertView) => adapter.GetView(position, convertView, this);
        internal virtual bool RowEnabled(int position) => adapter.IsEnabled(position);
        internal virtual long RowId(int position) => adapter.GetItemId(position);

        // Asks the adapter for every row, handing back the previous row of the same position and type.
        void Populate()
        {
            dataChanged = false;
            var old = children.ToArray();
            var oldTypes = rowTypes;
            int count = RowCount;
            rowTypes = new int[count];
            var rows = new List<View>();
            for (int i = 0; i < count; i++)
            {
                rowTypes[i] = RowType(i);
                // The convert view offered is only the old row at the same position and of the
                // same type; Android instead hands getView any scrapped view of that type,
                // whatever its old position.
                View convert = i < old.Length && i < oldTypes.Length && oldTypes[i] == rowTypes[i] && rowTypes[i] >= 0 ? old[i] : null;
                View row = MakeRow(i, convert);
                if (row == null)
                    throw new InvalidOperationException("The adapter returned a null view for position " + i);
                rows.Add(row);
            }
            for (int i = children.Count - 1; i >= 0; i--)
            {
                View c = children[i];
                DetachViewFromParent(i);
                if (!rows.Contains(c) && c.attached)
                    c.DispatchDetached();
            }
            foreach (View row in rows)
            {
                // A row that still has another parent is silently taken from it here, whereas
                // Android's list throws an IllegalStateException when getView returns a view that
                // already has a parent.
                if (row.parent != null)
                    ((ViewGroup)row.parent).RemoveView(row);
                bool wasAttached = row.attached;
                AttachViewToParent(row, -1, row.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
                if (attached && !wasAttached)
                    row.DispatchAttached();
            }
        }

        internal virtual int Columns(int width) => 1;

        /// <summary>
        /// Every row is measured and the heights are summed. Android's ListView measures only the
        /// first row when its height is Unspecified, and otherwise measures only enough rows to
        /// fill the given height.
        /// </summary>
        internal override void OnMeasure(int widthSpec, int heightSpec)
        {
            if (dataChanged)
                Populate();
            int width = SpecMode(widthSpec) == Unspecified ? 0 : SpecSize(widthSpec);
            columns = Math.Max(1, Columns(width - padL - padR));
            int cell = Math.Max(0, (width - padL - padR) / columns);
            int total = 0, rowH = 0, widest = 0;
            for (int i = 0; i < children.Count; i++)
            {
                View c = children[i];
                var lp = c.LayoutParameters;
                int ws = SpecMode(widthSpec) == Unspecified ? Spec(0, Unspecified) : ChildSpec(Spec(cell, Exactly), 0, lp.Width);
                c.Measure(ws, lp.Height >= 0 ? Spec(lp.Height, Exactly) : Spec(0, Unspecified));
                widest = Math.Max(widest, c.measuredW);
                rowH = Math.Max(rowH, c.Visibility == ViewStates.Gone ? 0 : c.measuredH);
                if (i % columns == columns - 1 || i == children.Count - 1)
                {
                    total += rowH;
                    rowH = 0;
                }
            }
            contentHeight = total + padT + padB;
            measuredW = Resolve(Math.Max(widest + padL + padR, minW), widthSpec);
            measuredH = Resolve(Math.Max(contentHeight, minH), heightSpec);
        }

        /// <summary>
        /// Every row is laid out once over the whole content, and the list scrolls through the
        /// view's ScrollY. Android's AbsListView instead lays out and shifts only the visible rows
        /// rather than scrolling the view itself.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int cell = Math.Max(0, (r - l - padL - padR) / columns);
            int y = padT, rowH = 0;
            for (int i = 0; i < children.Count; i++)
            {
                View c = children[i];
                int x = padL + (i % columns) * cell;
                int h = c.Visibility == ViewStates.Gone ? 0 : c.measuredH;
                c.Layout(x, y, x + c.measuredW, y + h);
                rowH = Math.Max(rowH, h);
                if (i % columns == columns - 1)
                {
                    y += rowH;
                    rowH = 0;
                }
            }
            ScrollTo(0, Math.Max(0, Math.Min(ScrollY, contentHeight - Height)));
        }

        internal int PositionAt(float x, float y)
        {
            y += ScrollY;
            for (int i = 0; i < children.Count; i++)
            {
                View c = children[i];
                if (c.Visibility == ViewStates.Visible && x >= c.Left && x < c.Right && y >= c.Top && y < c.Bottom)
                    return i;
            }
            return -1;
        }

        void SetScrollState(ScrollState state)
        {
            if (state == scrollState)
                return;
            scrollState = state;
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, state));
        }

        // A tap on a row is an item click (posted), a press held LongPressTimeout an item long click, a drag scrolls the
        // list (TouchScroll, then Fling when let go while moving fast, Idle once it stops).
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return Clickable || LongClickable;
            float slop = 8 * Host.Density;
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    downY = lastY = e.GetY();
                    lastDy = 0;
                    scrolling = longPressFired = false;
                    motionPosition = PositionAt(e.GetX(), e.GetY());
                    int token = ++touchToken;
                    if (motionPosition >= 0 && !RowEnabled(motionPosition))
                        motionPosition = -1;
                    if (motionPosition >= 0 && LongClickable)
                    {
                        int pos = motionPosition;
                        Host.Post(() =>
                        {
                            if (token == touchToken && !scrolling && pos < children.Count)
                                longPressFired = PerformItemLongClick(children[pos], pos, RowId(pos));
                        }, LongPressTimeout);
                    }
                    break;
                case MotionEventActions.Move:
                    if (!scrolling && Math.Abs(e.GetY() - downY) > slop)
                    {
                        scrolling = true;
                        touchToken++;
                        SetScrollState(ScrollState.TouchScroll);
                    }
                    if (scrolling)
                    {
                        lastDy = e.GetY() - lastY;
                        ScrollTo(0, Math.Max(0, Math.Min((int)(ScrollY - lastDy), contentHeight - Height)));
                    }
                    lastY = e.GetY();
                    break;
                case MotionEventActions.Up:
                    touchToken++;
                    if (scrolling)
                    {
                        // A fling here changes only the state: the content stays where the finger
                        // left it, and Idle follows after a fixed 250 ms. Android's list keeps
                        // scrolling and slows down until it settles.
                        if (Math.Abs(lastDy) > 20 * Host.Density)
                        {
                            SetScrollState(ScrollState.Fling);
                            Host.Post(() => { if (scrollState == ScrollState.Fling) SetScrollState(ScrollState.Idle); }, 250);
                        }
                        else
                            SetScrollState(ScrollState.Idle);
                    }
                    else if (motionPosition >= 0 && !longPressFired && motionPosition < children.Count)
                    {
                        int pos = motionPosition;
                        View row = children[pos];
                        Host.Post(() => PerformItemClick(row, pos, RowId(pos)));
                    }
                    motionPosition = -1;
                    break;
                case MotionEventActions.Cancel:
                    touchToken++;
                    motionPosition = -1;
                    if (scrolling)
                        SetScrollState(ScrollState.Idle);
                    break;
            }
            return true;
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }

        public bool ItemsCanFocus { get; set; }
    }

    public class GridView : AbsListView
    {
        internal int numColumns = 1, columnWidth;

        public GridView(Context context) : base(context) { }

        // auto_fit (-1) fits as many columns of the column width as the width holds (two without a column width).
        internal override int Columns(int width)
            => numColumns > 0 ? numColumns : columnWidth > 0 ? Math.Max(1, width / columnWidth) : 2;
    }

    public class ExpandableListView : ListView
    {
        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
            {
                Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; ChildPosition = childPosition; Id = id;
            }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public int ChildPosition { get; }
            public long Id { get; }
        }

        public class GroupClickEventArgs : EventArgs
        {
            public GroupClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, long id)
            {
                Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; Id = id;
            }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public long Id { get; }
        }

        IExpandableListAdapter expandable;
        readonly HashSet<int> expanded = new HashSet<int>();
        readonly List<(int group, int child)> flat = new List<(int, int)>();
        readonly Dictionary<(int, int), View> made = new Dictionary<(int, int), View>();

        public ExpandableListView(Context context) : base(context) { }

        public event EventHandler<ChildClickEventArgs> ChildClick;
        public event EventHandler<GroupClickEventArgs> GroupClick;

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            expandable?.UnregisterDataSetObserver(observer);
            expandable = adapter;
            expandable?.RegisterDataSetObserver(observer);
            expanded.Clear();
            made.Clear();
            ScrollTo(0, 0);
            InvalidateViews();
        }

        public bool ExpandGroup(int groupPosition)
        {
            bool changed = expandable != null && groupPosition >= 0 && groupPosition < expandable.GroupCount && expanded.Add(groupPosition);
            if (changed)
                InvalidateViews();
            return changed;
        }

        public bool CollapseGroup(int groupPosition)
        {
            bool changed = expanded.Remove(groupPosition);
            if (changed)
                InvalidateViews();
            return changed;
        }

        // Groups, each followed by its children when expanded.
        internal override int RowCount
        {
            get
            {
                flat.Clear();
                if (expandable == null)
                    return 0;
                expanded.RemoveWhere(g => g >= expandable.GroupCount);
                for (int g = 0; g < expandable.GroupCount; g++)
                {
                    flat.Add((g, -1));
                    if (expanded.Contains(g))
                        for (int c = 0; c < expandable.GetChildrenCount(g); c++)
                            flat.Add((g, c));
                }
                return flat.Count;
            }
        }

        internal override int RowType(int position) => flat[position].child < 0 ? 0 : 1;

        internal override View MakeRow(int position, View convertView)
        {
            var (g, c) = flat[position];
            // The convertView argument is ignored; the view last made for the same group or child
            // is passed in its place, whereas Android hands over a recycled view of the same row
            // type.
            made.TryGetValue((g, c), out View previous);
            View row = c < 0
                ? expandable.GetGroupView(g, expanded.Contains(g), previous, this)
                : expandable.GetChildView(g, c, c == expandable.GetChildrenCount(g) - 1, previous, this);
            made[(g, c)] = row;
            return row;
        }

        internal override bool RowEnabled(int position) => flat[position].child < 0 || expandable.IsChildSelectable(flat[position].group, flat[position].child);
        internal override long RowId(int position)
            => flat[position].child < 0 ? expandable.GetGroupId(flat[position].group) : expandable.GetChildId(flat[position].group, flat[position].child);

        // A group row toggles its group unless a GroupClick handler takes it; a child row raises ChildClick.
        public override bool PerformItemClick(View v, int position, long id)
        {
            if (position < 0 || position >= flat.Count)
                return false;
            var (g, c) = flat[position];
            if (c < 0)
            {
                if (GroupClick != null)
                {
                    var args = new GroupClickEventArgs(true, this, v, g, id);
                    GroupClick(this, args);
                    if (args.Handled)
                        return true;
                }
                if (!CollapseGroup(g))
                    ExpandGroup(g);
                return true;
            }
            if (ChildClick == null)
                return false;
            var cargs = new ChildClickEventArgs(true, this, v, g, c, id);
            ChildClick(this, cargs);
            return cargs.Handled;
        }
    }
}
