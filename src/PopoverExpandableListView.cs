/*
 * A popover whose content is an expandable list of products. The constructor sets the content
 * layout and finds the list, so the ids Popover looks up when showing are searched in that layout.
 * GetData then binds a new adapter built from the products and a gallery size, replacing any
 * earlier adapter.
 */
using System.Collections.Generic;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ProPresenter;

namespace TelnoBex.Droid
{
    public class PopoverExpandableListView : Popover
    {  
        public InteractiveDesignActivity _ida = null;
        public ExpandableListView expandableistView = null;
        public ProductExpandableListAdapter iela = null;

        public PopoverExpandableListView(Context context, InteractiveDesignActivity ida) : base(context,ida)
        {
            SetContentView(Resource.Layout.popover_view_controller);
            expandableistView = (ExpandableListView)FindViewById(Resource.Id.elv);
            _ida = ida;
        }

        public void GetData(List<Product> list, int nGallerySize)
        {
            iela = new ProductExpandableListAdapter(LayoutInflater.FromContext(Context), list, nGallerySize);
            expandableistView.SetAdapter(iela);
        }
    }
}
