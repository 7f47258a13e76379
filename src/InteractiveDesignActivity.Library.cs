using System;
using Android.Graphics;
using MonoCross.Droid;
using ProPresenter;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<ProPresenter.InteractiveDesign>
    {
        // The library's image dialog (ShowHttpImageSelectedDialog) and what it shows: the object,
        // its downloaded picture, and the results grid and category list it was opened from.
        Android.App.Dialog scrollDialog;
        LandscapeObject shownObject;
        Bitmap shownBitmap;
        HttpImageGridView shownGrid;
        HttpImageExpandableListView shownCategories;

        // "Add Image To Design": closes the library and places the shown object with its picture.
        void Image_Item_Click(object sender, EventArgs e)
        {
            LandscapeObject lo = shownObject;
            Bitmap bmp = shownBitmap;
            if (scrollDialog != null) scrollDialog.Dismiss();
            if (shownGrid != null) shownGrid.Dismiss();
            if (shownCategories != null) shownCategories.Dismiss();
            shownObject = null;
            shownBitmap = null;
            shownGrid = null;
            shownCategories = null;
            if (lo != null && bmp != null) AddHttpObject(lo, bmp);
        }

        // "Cancel": closes the image dialog; the results grid stays open.
        void Item_Cancel(object sender, EventArgs e)
        {
            if (scrollDialog != null) scrollDialog.Dismiss();
            shownObject = null;
            shownBitmap = null;
        }
    }
}
