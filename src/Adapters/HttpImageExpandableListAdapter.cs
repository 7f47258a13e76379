/*
 * Shows image-library categories as groups of their subcategories, each child row with the
 * subcategory name and its object count, using the base class's category grouping and touch
 * selection.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using ProPresenter;

namespace TelnoBex.Droid
{
    // The image library's categories, each with its subcategories and their object counts.
    public class HttpImageExpandableListAdapter : CategoryListAdapter<HttpCategories>
    {
        readonly int _nRowHeight;

        public HttpImageExpandableListAdapter(LayoutInflater inflater, List<HttpCategories> list, int nGallerySize)
            : base(inflater, list, c => c.Category, Resource.Layout.http_category_group, Resource.Id.categoryname, Resource.Layout.http_category_item)
        {
            _nRowHeight = nGallerySize;
        }

        protected override string NameOf(HttpCategories item)
        {
            return item.SubCategory;
        }

        protected override void Bind(View row, HttpCategories item)
        {
            // The value passed as nGallerySize serves here as each child row's minimum height, not
            // as a width.
            row.SetMinimumHeight(_nRowHeight);
            row.FindViewById<TextView>(Resource.Id.subcategoryname).Text = item.SubCategory;
            row.FindViewById<TextView>(Resource.Id.subcategorycount).Text = item.ObjectCount.ToString();
        }
    }
}
