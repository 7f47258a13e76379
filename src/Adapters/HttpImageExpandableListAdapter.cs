using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using ProPresenter;

namespace TelnoBex.Droid
{
    // The image library's categories, each with its subcategories and their object counts. The
    // subcategory row last touched is the selected one.
    public class HttpImageExpandableListAdapter : BaseExpandableListAdapter
    {
        readonly LayoutInflater _inflater;
        readonly int _nRowHeight;
        readonly List<string> _groups = new List<string>();
        readonly Dictionary<string, List<HttpCategories>> _children = new Dictionary<string, List<HttpCategories>>();
        readonly Dictionary<View, HttpCategories> _rows = new Dictionary<View, HttpCategories>();
        HttpCategories _selected;

        public HttpImageExpandableListAdapter(LayoutInflater inflater, List<HttpCategories> list, int nGallerySize)
        {
            _inflater = inflater;
            _nRowHeight = nGallerySize;
            if (list == null) return;
            foreach (HttpCategories c in list)
            {
                string category = c.Category ?? string.Empty;
                if (!_children.ContainsKey(category))
                {
                    _groups.Add(category);
                    _children[category] = new List<HttpCategories>();
                }
                _children[category].Add(c);
            }
        }

        public HttpCategories GetSelectedProduct()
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
            return _children[_groups[groupPosition]][childPosition].SubCategory;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return ((long)groupPosition << 32) | (uint)childPosition;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            View row = convertView ?? _inflater.Inflate(Resource.Layout.http_category_group, parent, false);
            row.FindViewById<TextView>(Resource.Id.categoryname).Text = _groups[groupPosition];
            return row;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = _inflater.Inflate(Resource.Layout.http_category_item, parent, false);
                row.SetMinimumHeight(_nRowHeight);
                // Not consumed: the list still gets the touch for its child click.
                row.Touch += (sender, e) =>
                {
                    HttpCategories c;
                    if (e.Event.Action == MotionEventActions.Down && _rows.TryGetValue((View)sender, out c)) _selected = c;
                    e.Handled = false;
                };
            }
            HttpCategories item = _children[_groups[groupPosition]][childPosition];
            _rows[row] = item;
            row.FindViewById<TextView>(Resource.Id.subcategoryname).Text = item.SubCategory;
            row.FindViewById<TextView>(Resource.Id.subcategorycount).Text = item.ObjectCount.ToString();
            return row;
        }
    }
}
