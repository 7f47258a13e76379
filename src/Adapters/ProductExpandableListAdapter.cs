using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using ProPresenter;

namespace TelnoBex.Droid
{
    // The object gallery: products grouped by category, a row per product with its picture, name
    // and botanical name. The row last touched is the selected product (a long press drags it).
    public class ProductExpandableListAdapter : BaseExpandableListAdapter
    {
        readonly LayoutInflater _inflater;
        readonly int _nGallerySize;
        readonly List<string> _groups = new List<string>();
        readonly Dictionary<string, List<Product>> _children = new Dictionary<string, List<Product>>();
        readonly Dictionary<View, Product> _rows = new Dictionary<View, Product>();
        Product _selected;

        public ProductExpandableListAdapter(LayoutInflater inflater, List<Product> list, int nGallerySize)
        {
            _inflater = inflater;
            _nGallerySize = nGallerySize;
            if (list == null) return;
            foreach (Product p in list)
            {
                string category = p.Category ?? string.Empty;
                if (!_children.ContainsKey(category))
                {
                    _groups.Add(category);
                    _children[category] = new List<Product>();
                }
                _children[category].Add(p);
            }
        }

        public Product GetSelectedProduct()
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
            return _children[_groups[groupPosition]][childPosition].Name;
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
            View row = convertView ?? _inflater.Inflate(Resource.Layout.product_list_group, parent, false);
            row.FindViewById<TextView>(Resource.Id.groupname).Text = _groups[groupPosition];
            return row;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = _inflater.Inflate(Resource.Layout.product_list_item, parent, false);
                // Not consumed: the list still gets the touch for its click and long press.
                row.Touch += (sender, e) =>
                {
                    Product p;
                    if (e.Event.Action == MotionEventActions.Down && _rows.TryGetValue((View)sender, out p)) _selected = p;
                    e.Handled = false;
                };
            }
            Product product = _children[_groups[groupPosition]][childPosition];
            _rows[row] = product;

            ImageView icon = row.FindViewById<ImageView>(Resource.Id.flowericon);
            icon.SetImageBitmap(product.Image);
            if (icon.LayoutParameters != null) icon.LayoutParameters.Width = _nGallerySize;
            row.FindViewById<TextView>(Resource.Id.productname).Text = product.Name;
            TextView botanical = row.FindViewById<TextView>(Resource.Id.productbotanical);
            botanical.Text = product.Botanical ?? string.Empty;
            botanical.Visibility = string.IsNullOrEmpty(product.Botanical) ? ViewStates.Gone : ViewStates.Visible;
            return row;
        }
    }
}
