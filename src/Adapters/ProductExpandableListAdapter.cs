/*
 * Shows products grouped by Category, each child row with the product's bitmap, name and botanical
 * name; grouping, recycling and selection come from CategoryListAdapter.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using ProPresenter;

namespace TelnoBex.Droid
{
    // The object gallery: products grouped by category, a row per product with its picture, name
    // and botanical name.
    public class ProductExpandableListAdapter : CategoryListAdapter<Product>
    {
        readonly int _nGallerySize;

        public ProductExpandableListAdapter(LayoutInflater inflater, List<Product> list, int nGallerySize)
            : base(inflater, list, p => p.Category, Resource.Layout.product_list_group, Resource.Id.groupname, Resource.Layout.product_list_item)
        {
            _nGallerySize = nGallerySize;
        }

        protected override string NameOf(Product product)
        {
            return product.Name;
        }

        protected override void Bind(View row, Product product)
        {
            ImageView icon = row.FindViewById<ImageView>(Resource.Id.flowericon);
            icon.SetImageBitmap(product.Image);
            // The icon width follows nGallerySize only when the inflated icon has layout
            // parameters; otherwise it keeps its own size.
            if (icon.LayoutParameters != null) icon.LayoutParameters.Width = _nGallerySize;
            row.FindViewById<TextView>(Resource.Id.productname).Text = product.Name;
            TextView botanical = row.FindViewById<TextView>(Resource.Id.productbotanical);
            botanical.Text = product.Botanical ?? string.Empty;
            // A null or empty botanical name hides its line, so no blank space is left.
            botanical.Visibility = string.IsNullOrEmpty(product.Botanical) ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
