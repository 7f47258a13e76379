/*
 * Groups a flat list of items into expandable-list groups by a category key and serves them to the
 * list, leaving subclasses to name a child and fill its row. The constructor builds the groups
 * once, and the Get methods then index them by position. Each new row view gets one touch handler.
 * Because rows are recycled, _rows records which item a child row currently shows, so the handler
 * can set _selected to that item on a touch down; a touch on a group row clears it.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;

namespace TelnoBex.Droid
{
    // Items grouped by their category, a row per item. The child row last touched is the selected
    // item (a long press on a row starts with that touch too).
    public abstract class CategoryListAdapter<T> : BaseExpandableListAdapter where T : class
    {
        readonly LayoutInflater _inflater;
        readonly int _groupLayout, _groupText, _childLayout;
        readonly List<string> _groups = new List<string>();
        readonly Dictionary<string, List<T>> _children = new Dictionary<string, List<T>>();
        /// <summary>
        /// Row view to the item it was last bound to; a recycled row's entry is overwritten on each
        /// bind, so lookups give the item now shown.
        /// </summary>
        readonly Dictionary<View, T> _rows = new Dictionary<View, T>();
        T _selected;

        protected CategoryListAdapter(LayoutInflater inflater, List<T> list, Func<T, string> category, int groupLayout, int groupText, int childLayout)
        {
            _inflater = inflater;
            _groupLayout = groupLayout;
            _groupText = groupText;
            _childLayout = childLayout;
            // A null list leaves the adapter with no groups.
            if (list == null) return;
            foreach (T item in list)
            {
                string name = category(item) ?? string.Empty;
                // Groups keep the order in which their category first appears: categories A, B, A
                // give groups A then B, with A holding two items.
                if (!_children.ContainsKey(name))
                {
                    _groups.Add(name);
                    _children[name] = new List<T>();
                }
                _children[name].Add(item);
            }
        }

        protected abstract string NameOf(T item);

        protected abstract void Bind(View row, T item);

        /// <summary>
        /// Null until a child row is touched, and null again after a group row is touched.
        /// </summary>
        public T GetSelectedProduct()
        {
            return _selected;
        }

        public override int GroupCount { get { return _groups.Count; } }

        public override bool HasStableIds { get { return true; } }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return _groups[groupPosition];
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return _children[_groups[groupPosition]].Count;
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return NameOf(_children[_groups[groupPosition]][childPosition]);
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // The group goes in the high 32 bits and the child in the low 32; the uint cast stops
            // sign extension from spilling into the group part. Group 2, child 5 gives 8589934597.
            return ((long)groupPosition << 32) | (uint)childPosition;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = _inflater.Inflate(_groupLayout, parent, false);
                // A touch on a group row leaves no selected item, so its long press drags nothing.
                row.Touch += (sender, e) =>
                {
                    if (e.Event.Action == MotionEventActions.Down) _selected = null;
                    e.Handled = false;
                };
            }
            row.FindViewById<TextView>(_groupText).Text = _groups[groupPosition];
            return row;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = _inflater.Inflate(_childLayout, parent, false);
                // Not consumed: the list still gets the touch for its click and long press.
                row.Touch += (sender, e) =>
                {
                    T item;
                    if (e.Event.Action == MotionEventActions.Down && _rows.TryGetValue((View)sender, out item)) _selected = item;
                    e.Handled = false;
                };
            }
            T child = _children[_groups[groupPosition]][childPosition];
            // Recorded on every bind, not only on inflate, because convertView may come back
            // showing another item.
            _rows[row] = child;
            Bind(row, child);
            return row;
        }
    }
}
