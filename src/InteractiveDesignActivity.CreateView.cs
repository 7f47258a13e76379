/*
 * Builds the editing surface for a design: a two-way scroll view holding a layer view whose child
 * 0 is the backdrop image, followed by one image view for each design item that has a loadable
 * bitmap and a positive size, and finally a resize and rotate handle. OnCreateView scales the
 * backdrop to the usable display height and applies the same factor to every item's position and
 * size. Items without a size and favourite images become gallery products for the popover list,
 * which is wired for tap-to-add and long-press dragging. Fields set here, such as fImageScale,
 * nViewXOffset, fGalleryWidth and the subcategory and flip lists, are shared with the rest of the
 * class. The helpers at the end find layers by child position, so they rely on the backdrop
 * staying at index 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using MonoCross.Droid;
using ProPresenter;
using AndroidRect = Android.Graphics.Rect;
using AndroidRectF = Android.Graphics.RectF;
using AndroidPath = Android.Graphics.Path;
using AndroidCanvas = Android.Graphics.Canvas;
using AndroidPaint = Android.Graphics.Paint;
using AndroidColor = Android.Graphics.Color;
using Path = System.IO.Path;
using Android.Gms.Ads;

namespace TelnoBex.Droid
{
    /// <summary>
    /// design edit interactive layers
    /// </summary>
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        /************************** interactive layer view ************************/

        /// <summary>
        /// creating the fragment view
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A null model, or a model with neither Files nor Items, cannot be shown. A model that
            // has Files but no Items still goes on to build the view.
            if (this.Model == null || (this.Model != null && this.Model.Files == null && this.Model.Items == null))
            {
                // Before returning a null view, the loading indicator is removed and the static
                // view and list references on MainActivity are cleared. This is the same cleanup
                // the catch block at the end performs.
                ProPresenter.App.DisposeLoadingView();
                MainActivity.homeView = null ;
                MainActivity.designView = null ;
                MainActivity.designList = null;
                MainActivity.presentationList = null;
                // Returning null gives the fragment no view at all.
                return null;
            }

            // Any exception thrown while the view is built ends in the catch block below. That
            // block resets the main activity's drop-down to item 0, shows a toast and returns
            // null.
            try
            {
                /*************************** MIscellaneous *************************/
                ProPresenter.App.Settings.Read();
                // nAdHeight stays 0 unless a trial banner is created. It is later subtracted from
                // the height available to the backdrop, so without a banner the backdrop can use
                // the full height below half the top bar.
                int nAdHeight = 0;
                if (App.bIsInTrial && App.Settings.IsInTrial)
                {
                    // The banner's smart-banner height is measured only to reserve vertical space
                    // in the layout calculation below.
                    ad = new AdView(App._lastcontext);
                    if (ad != null)
                    {
                        ad.AdSize = AdSize.SmartBanner;
                        ad.AdUnitId = AppID.ADUnitID;
                        // This is the pixel height of the smart banner in the given context, which
                        // takes the density into account.
                        nAdHeight = ad.AdSize.GetHeightInPixels(App._lastcontext);
                    }
                }
                // The camera flag is cleared each time the design view is created.
                ProPresenter.App.bUseCamera = false;
                ProPresenter.App.Settings.Read();
                /**********************************************************************/

                /*************************** frag view (external scroll view) ****************************/
                bLockBackground = App.Settings.LockBackground;
                // hvsv is the outer scroll view that this method returns. The inner layer view ril
                // is added to it near the end, so hvsv always has ril as its only child at index
                // 0, which is what InvalidateDesignView, GetPatternCount and the click handler
                // read.
                HVScrollView hvsv = new HVScrollView(container.Context, this);
                /*************************************************************************************/

                /***** init some vars ******/
                var imageWidth = 0;
                // Both sizes start at 0 and are replaced either by the decoded backdrop's size or
                // by a default size.
                var imageHeight = 0;
                // dbm holds the backdrop bitmap through every scaling step until it is handed to
                // the image view.
                Bitmap dbm = null;
                // For a new view no base photograph is decoded. dbm stays null and a blank white
                // backdrop is created further down.
                if(!ProPresenter.App.bNewView)
                    dbm = GraphicsUtility.GetBitmapFromFile(Path.Combine(this.Model.BaseDirectory, this.Model.BasePhotograph.Image), 0, 0, true);
                
                // for existing pictures
                // if user take a picture we need to save a local copy
                // so they can modify their picture (otherwise the camera picture are temporary only and user cant do some jobs)
                if (Model.BasePhotograph.Image.Contains("Favorites") || Model.BasePhotograph.Image.Length > 12 )
                {
                    // The original name is kept so it can be restored if the copy in the
                    // background task does not produce the destination file.
                    string sSaveSource = Model.BasePhotograph.Image;
                    string sSource = Path.Combine(Model.BaseDirectory, Model.BasePhotograph.Image);
                    // Every copied backdrop is stored under the same fixed name in the design's
                    // base directory.
                    string sDest = Path.Combine(Model.BaseDirectory, "Layer1.png");
                    // The paths must differ, because otherwise the destination would be deleted
                    // and then copied from itself. The backdrop was already decoded into dbm
                    // above, so deleting a temporary source after the copy does not affect what
                    // is shown. A picture from the favourites is the user's and is kept.
                    if (System.IO.File.Exists(sSource) && sSource != sDest)
                    {
                        // The copy runs on a thread-pool thread, so OnCreateView returns without
                        // waiting for it. Model.BasePhotograph.Image is therefore changed from
                        // that thread while the view is already in use.
                        ThreadPool.QueueUserWorkItem((object state) =>
                        {
                            // first set standard layer
                            Model.BasePhotograph.Image = "Layer1.png";
                            // An existing Layer1.png from an earlier save is removed first, so the
                            // copy writes a fresh file.
                            if (File.Exists(sDest)) { // on save the same name ovewrite it
                                File.Delete(sDest);
                            }
                            MonoCross.Utilities.MXDevice.File.Copy(sSource, sDest);
                            // If the destination is still missing after the copy, the model points
                            // back at the original image. If it exists, a temporary source is
                            // deleted, but a source whose name contains Favorites is kept.
                            if (!File.Exists(sDest)) { // copy exception
                                Model.BasePhotograph.Image = sSaveSource;
                            } else if (!sSaveSource.Contains("Favorites")) {
                                File.Delete(sSource);   // on success delete temp file
                            }
                        });
                    }
                }

                // The backdrop's own pixel size drives all later scaling. Only when nothing was
                // decoded is a default size chosen.
                if (dbm != null) { imageWidth = dbm.Width; imageHeight = dbm.Height; }
                else
                {
                    // default for 10 inch tablet landscape
                    imageWidth = 1024;
                    // The first default is 1024 x 768. It becomes 1536 x 1152 on displays more
                    // than 1200 pixels tall.
                    imageHeight = 768;
                    // diplay height 1200 and above
                    if (Resources.DisplayMetrics.HeightPixels > 1200)
                    { //set design to 12 inch
                        imageWidth = 1536; 
                        imageHeight = 1152;
                    }
                    // A known app view size overrides both defaults. The width is derived from the
                    // height at about 4:3. For example, a height of 900 gives a width of (int)(900
                    // * 1.3334) = 1200.
                    if (App.nAppViewWidth > 0 && App.nAppViewHeight > 0)
                    {
                        imageWidth = (int)(App.nAppViewHeight * 1.3334f);
                        imageHeight = App.nAppViewHeight;
                    }
                    // get a blank bitmap with default size
                    dbm = GraphicsUtility.CreateBlankBitmap(imageWidth, imageHeight, Color.White, true);

                }
                /*** resize backdrop image to device ***/
                nBackImageWidth = imageWidth;
                // nBackImageWidth, nBackImageHeight and fBaseHeight keep the unscaled backdrop
                // size. imageWidth and imageHeight are rescaled below.
                nBackImageHeight = imageHeight;
                fBaseHeight = imageHeight;
                /***************************************/
                /*************************************************************************************************************/

                /************ inner layer view ********/
                var ril = new LayerRelativeView(container.Context, this);
                // Gray fills any area of the layer view that the backdrop does not cover.
                ril.SetBackgroundColor(Color.Gray);

                // set view size
                DisplayMetrics metrics = Resources.DisplayMetrics;
                int width = (int)(metrics.WidthPixels / Resources.DisplayMetrics.Density);
                int height = (int)(metrics.HeightPixels / Resources.DisplayMetrics.Density);
                width = metrics.WidthPixels;
                // From this point width and height are the display's physical pixel size, unless
                // the app view size replaces them below.
                height = metrics.HeightPixels;

                // testing bigger handle size for all 10 inch devices
                if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density >= 2) ||
                    (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density > 2)) 
                {
                    // The larger handle size is used on displays taller than 720 px with a density
                    // of at least 2, and on displays up to 720 px tall with a density above 2. All
                    // other displays keep the field's existing value.
                    nGlobalHandleSize = 80;
                }
                /******************** Resize the image ************/
                if(App.nAppViewWidth > 0 && App.nAppViewHeight > 0 ){
                    width = App.nAppViewWidth;
                    height = App.nAppViewHeight;
                }
                // Only half of the top bar's height is reserved.
                int ntopbar = MainActivity._legacybar.Height / 2;
                // viewmax is the height the backdrop is scaled to. For example, with height 1600,
                // a top bar of 112 and no banner, viewmax = 1600 - 56 - 0 = 1544.
                int viewmax = height - ntopbar - nAdHeight;
                if (imageHeight != viewmax)
                {
                    /***** resize factor ******/
                    float rsize = (float)viewmax / imageHeight;
                    double rdx = Math.Round(rsize, 3, MidpointRounding.ToEven);
                    rsize = (float)rdx;
                    /**************************/
                    imageWidth = (int)Math.Round((rsize * imageWidth));
                    imageHeight = (int)Math.Round((rsize * imageHeight));

                    /***** store resize factor ******/
                    fImageScale = rsize;
                    /*********************************/

                    if (dbm != null)
                    {
                        // If scaling returns null, dbm is kept unscaled. The height check at the
                        // image view below then scales it a second time.
                        Bitmap paddedBmp = GraphicsUtility.ScaleBitmapXY(dbm, imageWidth, imageHeight, true, 1);
                        if (paddedBmp != null)
                        {
                            // dispose old bitmap
                            if (dbm != null)
                            {
                                // The old backdrop is recycled right away to release its native
                                // pixel memory before the copy is made.
                                dbm.Recycle();
                                dbm.Dispose();
                                dbm = null;
                            }
                            // The copy uses RGB_565, which stores 2 bytes per pixel and has no
                            // alpha channel. This is enough for an opaque backdrop and halves the
                            // memory of a 32-bit bitmap.
                            dbm = paddedBmp.Copy(Bitmap.Config.Rgb565, true);
                            if (dbm != null && dbm.Width > 0 && dbm.Height > 0) 
                            {
                                // The intermediate scaled bitmap is recycled only when the copy
                                // succeeded. Otherwise it is left as it is.
                                if (paddedBmp != null)
                                {
                                    paddedBmp.Recycle();
                                    paddedBmp.Dispose();
                                    paddedBmp = null;
                                }
                            }
                        }
                    }
                }
                // backdrop image is still to small for device canvas 
                // set it to initial zoomed mode
                else 
                {
                    // small image so zooom initial
                    if (imageHeight < (int)(height * 0.6f))
                    {
                        // This branch only runs when the backdrop already fits viewmax exactly. It
                        // flags an initial 1.5x zoom when the backdrop is shorter than 60% of the
                        // display. For example, with height 1600 the limit is 960 px.
                        bDoInitialZoom = true;
                        fInitialZoomFactor = 1.5f;
                    }
                }
                // nViewXOffset centres the backdrop horizontally and is added to every layer's X.
                // For example, (2560 - 2058) / 2 = 251. When the backdrop is at least as wide as
                // the display, the field keeps its existing value.
                if(width>imageWidth) nViewXOffset = (width - imageWidth) / 2;
                // The layer view is made taller than the display by half the unscaled backdrop
                // height. For example, 1600 + 768 / 2 = 1984.
                ril.LayoutParameters = new FrameLayout.LayoutParams(width, height + (int)(fBaseHeight  / 2f));
                /************************ set self to the main screen image **************************/
                var imageView = new Android.Widget.ImageView(container.Context);
                imageView.SetAdjustViewBounds(true);
                imageView.SetScaleType(ImageView.ScaleType.FitXy);
                imageView.SetBackgroundColor(Color.Transparent);
                imageView.DrawingCacheEnabled = true;
                if (dbm != null)
                {
                    // The heights still differ here when the earlier scaling returned null. In
                    // that case the scaling is tried once more, and a blank white bitmap is used
                    // if it fails again.
                    if (dbm.Height != imageHeight)
                    {
                        Bitmap paddedBmp2 = GraphicsUtility.ScaleBitmapXY(dbm, imageWidth, imageHeight, true, 1);
                        if (dbm != null)
                        {
                            dbm.Recycle();
                            dbm.Dispose();
                            dbm = null;
                        }
                        if (paddedBmp2 != null) { 
                            imageView.SetImageBitmap(paddedBmp2);
                        }
                        else imageView.SetImageBitmap(GraphicsUtility.CreateBlankBitmap(imageWidth, imageHeight, Color.White, true));
                    }
                    else
                    {
                        imageView.SetImageBitmap(dbm);
                    }

                }
                else imageView.SetImageBitmap(GraphicsUtility.CreateBlankBitmap(imageWidth, imageHeight, Color.White, true));
                // The layout size is the scaled backdrop size, and FitXY stretches the bitmap to
                // fill it exactly.
                imageView.LayoutParameters = new RelativeLayout.LayoutParams(imageWidth, imageHeight);
                imageView.SetX(nViewXOffset);
                imageView.SetY(0);
                ril.AddView(imageView);
                /*************************************************************************************/
                #region Layer Objects
                /******************* layer objects + gallery grouping *********************/
                List<Product> galleryProducts = new List<Product>();
                // b holds the current item's full bitmap. It is shared by both loops and released
                // in each iteration's finally block, so a failed load never reuses the previous
                // item's bitmap.
                Bitmap b = null;

                if (Model.Items != null)
                {
                    for (int j = 0; j < Model.Items.Count(); j++)
                    {
                        try
                        {
                            // A missing file or a failed decode leaves b null, and the item is
                            // skipped entirely.
                            if (File.Exists(Path.Combine(Model.Items[j].ImageDirectory, Model.Items[j].ImageFileName)))
                            {
                                try
                                {
                                    // The bitmap is requested at the item's stored unscaled width
                                    // and height. The scale factor is applied afterwards.
                                    b = GraphicsUtility.GetBitmapFromFile(Path.Combine(Model.Items[j].ImageDirectory, Model.Items[j].ImageFileName), (int)Model.Items[j].Width, (int)Model.Items[j].Height, false);
                                }
                                catch { }
                            }
                            if (b != null)
                            {
                                /*************** Layer Images *********************/
                                if (Model.Items[j].Width > 0 && Model.Items[j].Height > 0)
                                {
                                    var imageView_l = new LayerImageView(container.Context, this);
                                    imageView_l.SetAdjustViewBounds(true);
                                    imageView_l.SetScaleType(ImageView.ScaleType.FitXy);
                                    imageView_l.SetBackgroundColor(Color.Transparent);
                                    float imgSizeW = Model.Items[j].Width;
                                    float imgSizeH = Model.Items[j].Height;
                                    float dPosX = Model.Items[j].X;
                                    float dPosY = Model.Items[j].Y;
                                    // The item's stored values are in backdrop-pixel units and are
                                    // multiplied by the same factor as the backdrop. For example,
                                    // X 100 and Width 200 at scale 2.01 become 201 and 402. X then
                                    // gets the centring offset, giving 452.
                                    if (fImageScale != 1)
                                    {
                                        imgSizeW *= fImageScale;
                                        imgSizeH *= fImageScale;
                                        dPosX *= fImageScale;
                                        dPosY *= fImageScale;
                                    }
                                    Bitmap bm = GraphicsUtility.ScaleBitmapXY(b, (int)imgSizeW, (int)imgSizeH, false, 1);

                                    // Var2 is flip flag; so reset;
                                    Model.Items[j].Var2 = string.Empty;
                                    // An Angle of -1 marks a mirrored item. It is never used as a
                                    // rotation, because rotation below only applies to angles
                                    // strictly between 0 and 360.
                                    if( (Model.Items[j].Angle == -1) && bm != null ){ 
                                        Bitmap dstF = GraphicsUtility.MirrorImage(bm, bm.Width, bm.Height, false);
                                        if (bm != null && dstF != null) 
                                        { 
                                            bm.Recycle();
                                            bm.Dispose();
                                            bm = null;
                                            if (dstF != null)
                                            {
                                                // The mirrored bitmap is copied to ARGB_4444, which
                                                // keeps transparency at 2 bytes per pixel. The
                                                // intermediate bitmap is then recycled.
                                                bm = dstF.Copy(Bitmap.Config.Argb4444, true);
                                                if (dstF != null)
                                                {
                                                    dstF.Recycle();
                                                    dstF.Dispose();
                                                    dstF = null;
                                                    Model.Items[j].Var2 = "F";
                                                }
                                            }
                                        }
                                    }

                                    imageView_l.SetImageBitmap(bm);
                                    imageView_l.LayoutParameters = new RelativeLayout.LayoutParams((int)imgSizeW, (int)imgSizeH);
                                    imageView_l.SetX(dPosX + nViewXOffset);
                                    imageView_l.SetY(dPosY);
                                    imageView_l.DrawingCacheEnabled = true;
                                    // The view gets its own clone of the item. Position holds
                                    // on-screen coordinates, including the scale and the centring
                                    // offset, while Width and Height keep the unscaled model
                                    // values.
                                    imageView_l.dItem = (DesignItem)Model.Items[j].Clone();
                                    imageView_l.dItem.Size = Model.Items[j].Size;
                                    imageView_l.dItem.Position = new System.Drawing.PointF(imageView_l.GetX(), imageView_l.GetY());
                                    imageView_l.dItem.Width = Model.Items[j].Width;
                                    imageView_l.dItem.Height = Model.Items[j].Height;
                                    // _FlipList records the model index of each item that is
                                    // mirrored by angle or whose Var1 is 1. The list is created on
                                    // first use.
                                    if (Model.Items[j].Angle == -1 || Model.Items[j].Var1 == 1)
                                    {
                                        if (_FlipList == null) _FlipList = new List<int>();
                                        _FlipList.Add(j);
                                    }
                                    imageView_l.dItem.Angle = Model.Items[j].Angle;

                                    if (imageView_l.dItem.Angle > 0 && imageView_l.dItem.Angle < 360) imageView_l.Rotation = imageView_l.dItem.Angle;

                                    // Hidden items are still added to the layer view, so they keep
                                    // their child position, but they take no space while Gone.
                                    if (Model.Items[j].IsHidden > 0)
                                    {
                                        imageView_l.Visibility = ViewStates.Gone;
                                    }
                                    // The tag stores the index into Model.Items so the view can be
                                    // matched back to its model item.
                                    imageView_l.Tag = j;
                                    ril.AddView(imageView_l);

                                }
                                /*************************************************************/

                                /***************** galleries ********************/
                                if (b != null && !ProPresenter.App.bIsHome)
                                {
                                    // in this case we need all subcategories (with .imagepath in this case) = the parent directory
                                    string scat = Model.Items[j].ImageFileName;
                                    // The subcategory is the file name's parent folder with its
                                    // leading separator. For example, Plants/Trees/oak.png gives
                                    // Plants/Trees and then /Trees. A name without a separator
                                    // makes Remove throw, the outer catch skips the rest of the
                                    // item, and a layer that was already added remains.
                                    string subcat = scat.Remove(scat.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                                    if (subcat.LastIndexOf(System.IO.Path.DirectorySeparatorChar) != -1) subcat = subcat.Substring(subcat.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                                    // _subcategory and _isfavorite are parallel lists that share
                                    // an index. Each new subcategory is added once, with 0 if the
                                    // item that first introduced it has a size and 1 otherwise.
                                    if (_subcategory == null) _subcategory = new List<string>();
                                    if (_isfavorite == null) _isfavorite = new List<int>();

                                    if (_subcategory != null)
                                    {
                                        bool bCheck = false;
                                        for (int c = 0; c < _subcategory.Count(); c++)
                                        {
                                            if (_subcategory[c] == subcat)
                                            {
                                                bCheck = true;
                                                break;
                                            }
                                        }
                                        if (!bCheck)
                                        {
                                            _subcategory.Add(subcat);
                                            if( _isfavorite != null){
                                                if(Model.Items[j].Width > 0 && Model.Items[j].Height > 0) _isfavorite.Add(0);
                                                else _isfavorite.Add(1);
                                            }
                                        }
                                    }
                                    // Sized items are already on the canvas and are not turned
                                    // into gallery products. After this continue, the finally
                                    // block still releases b.
                                    if (Model.Items[j].Width > 0 && Model.Items[j].Height > 0) continue;

                                    // A product is added only once for each pair of common name
                                    // and subcategory. A later item with the same name in the same
                                    // folder is skipped.
                                    bool bIsInList = false;
                                    for (int k = 0; k < galleryProducts.Count(); k++)
                                    {
                                        if (galleryProducts[k].Name == Model.Items[j].Common)
                                        {
                                            if (galleryProducts[k].Category == subcat)
                                            {
                                                bIsInList = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (bIsInList) continue;

                                    Product p = new Product();
                                    p.Category = subcat;

                                    // The gallery thumbnail size is 13.75% of the view height. For
                                    // example, 1600 * 0.1375 = 220 px. The same value is passed to
                                    // the popover when its data is set.
                                    fGalleryBitmapSize = height * 0.1375f;
                                    p.Image = GraphicsUtility.ScaleBitmapWithAspect(b, fGalleryBitmapSize, false);
                                    p.Name = Model.Items[j].Common;
                                    if (!string.IsNullOrEmpty(Model.Items[j].Botanical) && Model.Items[j].Botanical != Model.Items[j].Common)
                                        p.Botanical = Model.Items[j].Botanical;
                                    p.ImageDirectory = Model.Items[j].ImageDirectory;
                                    p.ImageFileName = Model.Items[j].ImageFileName;
                                    // A product counts as a favourite only when both stored
                                    // dimensions are exactly 0. That is always the case here,
                                    // because the sized-item check above already skipped any item
                                    // with both dimensions positive.
                                    p.IsPattern = (Model.Items[j].IsPattern > 0) ? true : false;
                                    p.IsVisible = true; // singleton gallery will be always visible
                                    if (Model.Items[j].Width == 0 && Model.Items[j].Height == 0) p.IsFavorite = true;
                                    else p.IsFavorite = false;
                                    galleryProducts.Add(p);

                                }
                                // Each full bitmap is released as soon as its thumbnail exists,
                                // and a collection is forced in both runtimes to keep peak memory
                                // low while many images load.
                                b.Recycle();
                                b.Dispose();
                                b = null;
                                GC.Collect(1, GCCollectionMode.Forced);
                                Java.Lang.JavaSystem.Gc();
                            }
                        }
                        catch { 
                        }
                        // Also after a continue or an error, so the next item never reuses b.
                        finally { if (b != null) { b.Recycle(); b.Dispose(); b = null; } }
                    }
                }
                /************************************************************/
                // and now for every other image object
                if (ProPresenter.App.ModelFavorites.Items != null)
                {
                    // Favourite images go through the same grouping and duplicate check. They
                    // share galleryProducts, so a favourite with the same name and folder as a
                    // design item is not added twice. This loop also runs on the home screen,
                    // where every product's category is forced to Samples.
                    for (int k = 0; k < ProPresenter.App.ModelFavorites.Items.Count(); k++)
                    {
                        try
                        {
                            if (File.Exists(Path.Combine(ProPresenter.App.ModelFavorites.Items[k].ImageDirectory,
                                ProPresenter.App.ModelFavorites.Items[k].ImageFileName)))
                            {
                                try {
                                    // Favourites are decoded with 0, 0 as the requested size, the
                                    // same arguments used for the backdrop.
                                    b = GraphicsUtility.GetBitmapFromFile(Path.Combine(ProPresenter.App.ModelFavorites.Items[k].ImageDirectory,
                                        ProPresenter.App.ModelFavorites.Items[k].ImageFileName),
                                        0,
                                            0,
                                        false);
                                }
                                catch {
                                }
                                if (b != null)
                                {
                                    string scat = ProPresenter.App.ModelFavorites.Items[k].ImageFileName;
                                    string subcat = scat.Remove(scat.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                                    if (subcat.LastIndexOf(System.IO.Path.DirectorySeparatorChar) != -1) subcat = subcat.Substring(subcat.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                                    if (_subcategory == null) _subcategory = new List<string>();
                                    if (_isfavorite == null) _isfavorite = new List<int>();
                                    if (_subcategory != null)
                                    {
                                        bool bCheck = false;
                                        for (int c = 0; c < _subcategory.Count(); c++)
                                        {
                                            if (_subcategory[c] == subcat)
                                            {
                                                bCheck = true;
                                                break;
                                            }
                                        }
                                        if (!bCheck)
                                        {
                                            _subcategory.Add(subcat);
                                            if( _isfavorite != null){
                                                if(ProPresenter.App.ModelFavorites.Items[k].Width > 0 && ProPresenter.App.ModelFavorites.Items[k].Height > 0) _isfavorite.Add(0);
                                                else _isfavorite.Add(1);
                                            }
                                        }
                                    }

                                    // Favourites that have a size contribute only their
                                    // subcategory. The continue skips the explicit release below,
                                    // and the finally block recycles b instead.
                                    if (ProPresenter.App.ModelFavorites.Items[k].Width > 0 && ProPresenter.App.ModelFavorites.Items[k].Height > 0) continue;

                                    bool bIsInList = false;
                                    for (int k2 = 0; k2 < galleryProducts.Count(); k2++)
                                    {
                                        if (galleryProducts[k2].Name == ProPresenter.App.ModelFavorites.Items[k].Common)
                                        {
                                            if (galleryProducts[k2].Category == subcat)
                                            {
                                                bIsInList = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (bIsInList) continue;
                                    Product p = new Product();
                                    p.Category = subcat;
                                    if (ProPresenter.App.bIsHome) p.Category = "Samples";
                                    // The thumbnail size is recomputed here too, so it is set even
                                    // when only favourites produced products.
                                    fGalleryBitmapSize = height * 0.1375f;
                                    p.Image = GraphicsUtility.ScaleBitmapWithAspect(b, fGalleryBitmapSize, false);

                                    p.Name = ProPresenter.App.ModelFavorites.Items[k].Common;
                                    if (!string.IsNullOrEmpty(ProPresenter.App.ModelFavorites.Items[k].Botanical)
                                                && ProPresenter.App.ModelFavorites.Items[k].Botanical != ProPresenter.App.ModelFavorites.Items[k].Common)
                                        p.Botanical = ProPresenter.App.ModelFavorites.Items[k].Botanical;
                                    p.ImageDirectory = ProPresenter.App.ModelFavorites.Items[k].ImageDirectory;
                                    p.ImageFileName = ProPresenter.App.ModelFavorites.Items[k].ImageFileName;
                                    p.IsPattern = (ProPresenter.App.ModelFavorites.Items[k].IsPattern > 0) ? true : false;
                                    p.IsVisible = true;
                                    if (ProPresenter.App.ModelFavorites.Items[k].Width == 0 && ProPresenter.App.ModelFavorites.Items[k].Height == 0) p.IsFavorite = true;
                                    else p.IsFavorite = false;
                                    galleryProducts.Add(p);
                                    b.Recycle();
                                    b.Dispose();
                                    b = null;
                                    GC.Collect();
                                    Java.Lang.JavaSystem.Gc();
                                }

                            }
                        }
                        catch { }
                        finally { if (b != null) { b.Recycle(); b.Dispose(); b = null; } }
                    }
                }
                /***************** galleries ********************/
                if (this.popover == null) popover = new PopoverExpandableListView(container.Context, this);
                // The popover receives the product list and thumbnail size, then is sized to the
                // gallery width and full view height and anchored at the bottom left.
                if (this.popover != null)
                {
                    this.popover.GetData(galleryProducts, (int)fGalleryBitmapSize);
                    nViewHeight = height;
                    // fYOffset is captured by the child-click handler as the top limit for newly
                    // placed objects.
                    float fYOffset = MainActivity._legacybar.Height;
                    // The gallery takes 27.5% of the view width. For example, 2560 * 0.275 = 704
                    // px. fGalleryWidth is also used to place tapped products to the right of the
                    // gallery.
                    fGalleryWidth = width * 0.275f;
                    this.popover.PopoverSize = new AndroidRect(0, 0, (int)fGalleryWidth, nViewHeight);
                    this.popover.arrow = Popover.Arrow.Up;
                    this.popover.Window.Attributes.Alpha = 60f;
                    this.popover.Window.Attributes.Gravity = GravityFlags.Left | GravityFlags.Bottom;
                    this.popover.Window.SetLayout((int)fGalleryWidth, nViewHeight);
                    this.popover.Window.SetBackgroundDrawableResource(TelnoBex.Droid.Resource.Color.halfAlphaBlackHeader);
                    this.popover.Window.Attributes.X = 0;
                    this.popover.Window.Attributes.Y = 0;
                    this.popover.SetCanceledOnTouchOutside(true);
                    // A long press starts a drag with one clip holding three text items: item 0 is
                    // the product name, item 1 its image directory and item 2 its file name. The
                    // drop side reads them by these positions.
                    this.popover.expandableistView.ItemLongClick += new EventHandler<AdapterView.ItemLongClickEventArgs>((sender, e) =>
                    {
                        Product selprod = null;
                        if (popover.iela != null) selprod = popover.iela.GetSelectedProduct();
                        if (selprod != null && e.View != null && !string.IsNullOrEmpty(selprod.Name))
                        {
                            ClipData data = ClipData.NewPlainText(selprod.Name, selprod.Name);
                            ClipData dirClip = ClipData.NewPlainText(selprod.ImageDirectory, selprod.ImageDirectory);
                            ClipData fileClip = ClipData.NewPlainText(selprod.ImageFileName, selprod.ImageFileName);
                            data.AddItem(dirClip.GetItemAt(0));
                            data.AddItem(fileClip.GetItemAt(0));
                            // The outer scroll view is registered as the drag listener before the
                            // drag starts, so it receives the drag events.
                            this.popover.expandableistView.SetOnDragListener(hvsv);
                            // The shadow is drawn from the row's icon view when one is found, and
                            // from the whole row otherwise.
                            var wr_l = new WeakReference(e.View.FindViewById(Resource.Id.flowericon));
                            if (wr_l != null)
                            {
                                Android.Widget.ImageView child = wr_l.Target as Android.Widget.ImageView;
                                if (child != null)
                                {
                                    this.popover.expandableistView.StartDrag(data, new SolidShadow(child, AndroidColor.Gray), null, 0);
                                }
                                else this.popover.expandableistView.StartDrag(data, new SolidShadow(e.View, AndroidColor.Gray), null, 0);
                            }
                            else this.popover.expandableistView.StartDrag(data, new SolidShadow(e.View, AndroidColor.Gray), null, 0);
                        }
                        else
                        {
                            // When no named product is selected, the long press is cancelled and
                            // no drag starts.
                            this.popover.expandableistView.CancelLongPress();
                        }
                    });
                    // Tapping a gallery entry shows its name, plus the botanical name if there is
                    // one, and adds the product to the layer view at a point clamped inside the
                    // visible area. Any exception is swallowed, so a failed tap does nothing.
                    this.popover.expandableistView.ChildClick += new EventHandler<ExpandableListView.ChildClickEventArgs>((sender, e) =>
                    {
                        try
                        {
                            Product selprod = null;
                            if (popover.iela != null) selprod = popover.iela.GetSelectedProduct();
                            if (selprod != null)
                            {
                                string pLabel = selprod.Name;
                                if (!string.IsNullOrEmpty(selprod.Botanical)) pLabel += System.Environment.NewLine + selprod.Botanical;
                                Toast.MakeText(this.View.Context, pLabel, ToastLength.Long).Show();
                                Android.Views.View v_t = ((HVScrollView)this.View).GetChildAt(0);
                                // X is placed one and a half thumbnail widths right of the
                                // gallery. For example, 704 + 220 + 110 = 1034.
                                float nXPos = fGalleryWidth + selprod.Image.Width + selprod.Image.Width / 2;
                                // ensure that our point is more after gallery
                                if (nXPos < fGalleryWidth) nXPos = fGalleryWidth + 60;
                                // Y starts at the tapped row's position plus half the thumbnail
                                // height. It is then kept at least 60 px below fYOffset and kept
                                // so that the thumbnail plus 60 px still ends inside nViewHeight.
                                // For example, with height 1600 and a 220 px thumbnail, Y is at
                                // most 1320.
                                float nYPos = e.ClickedView.GetY() + this.popover.Window.Attributes.Y + selprod.Image.Height / 2;
                                if (nYPos < fYOffset + 60) nYPos = fYOffset + 60;
                                if (nYPos + selprod.Image.Height + 60> this.nViewHeight) nYPos = this.nViewHeight - (selprod.Image.Height + 60);
                                // The exact-type check means a subclass of LayerRelativeView would
                                // not receive the object.
                                if (v_t != null && v_t.GetType() == typeof(LayerRelativeView))
                                {
                                    ((LayerRelativeView)v_t).AddGalleryObject(nXPos, nYPos, selprod);
                                }
                            }
                        }
                        catch { }
                    });
                }

                // then the little handle view for rotating and resizing
                this.handleView = new LayerImageView(container.Context, this);
                this.handleView.SetAdjustViewBounds(true);
                this.handleView.SetScaleType(ImageView.ScaleType.FitXy);
                this.handleView.SetBackgroundColor(Color.Transparent);
                this.handleView.LayoutParameters = new RelativeLayout.LayoutParams(0, 0);
                this.handleView.SetX(0);
                this.handleView.SetY(0);
                ril.AddView(this.handleView);
                /*********************************************/

                /***** adding img view to scrollview ******/
                hvsv.SetBackgroundColor(Color.Gray);
                hvsv.AddView(ril);
                /*************************************************/
                /****** store view settings *******/
                nDisplayWidth = width;
                nDisplayHeight = height;
                bDidSave = false;
                // Existing projects start as saved and new projects start as unsaved.
                if(!ProPresenter.App.bNewProject) bDidSave = true;
                ProPresenter.App.sLastDesign = Model.Title; // remebemer last edited design
                /**********************************/
                #endregion
                return hvsv;
            }
            catch {
                // On failure the same MainActivity references as in the early return are cleared,
                // and the drop-down is moved back to its first entry so the user leaves the design
                // view.
                MainActivity.homeView = null ;
                MainActivity.designView = null ;
                MainActivity.designList = null;
                MainActivity.presentationList = null;
                MainActivity._legacybar.DropDownSelectedItemPosition = 0;
                MainActivity.SelectDropDownItem(0);
                Toast.MakeText(App._lastcontext, "Something went wrong - couldn't start design view\nplease try again or select another design.", ToastLength.Long).Show();
                return null;
            }
        }

        /// <summary>
        /// redraw the view
        /// </summary>
        public void InvalidateDesignView()
        {
            // The view is redrawn only when the fragment's view is the scroll view and its first
            // child is exactly a LayerRelativeView. In every other case nothing happens.
            if (this.View != null && this.View.GetType() == typeof(HVScrollView))
            {
                HVScrollView hv = (HVScrollView)this.View;
                if (hv.ChildCount > 0)
                {
                    Android.Views.View c = hv.GetChildAt(0);
                    if (c != null && c.GetType() == typeof(LayerRelativeView))
                        c.Invalidate();
                }
            }
        }

        /// <summary>
        /// handle dragging from gallery
        /// </summary>
        /// <param name="sender">the relativelayout (self)</param>
        /// <param name="e">the event arguments from TouchEvent</param>
        private void HandleDrag(object sender, Android.Views.View.DragEventArgs e)
        {
            // Handles drag events for the design view. On Started it records the start point and
            // takes focus, and it marks the Started, Drop and Ended events as handled.
            Android.Views.DragEvent evt = e.Event;
            switch (evt.Action)
            {
                case Android.Views.DragAction.Started:
                    {
                        // Returning handled for Started is what lets the view keep receiving the
                        // later events of this drag, including Drop and Ended.
                        e.Handled = true;
                        this.fDragX = evt.GetX();
                        this.fDragY = evt.GetY();
                        this.View.RequestFocusFromTouch();
                        this.View.RequestFocus();
                        break;
                    }
                case Android.Views.DragAction.Entered:
                    {
                        break;
                    }
                case Android.Views.DragAction.Exited:
                    {
                        break;
                    }
                case Android.Views.DragAction.Drop:
                    {
                        e.Handled = true;
                        // Clip item 0 is the product name set by the long-press handler.
                        string stext = e.Event.ClipData.GetItemAt(0).Text;
                        break;
                    }
                case Android.Views.DragAction.Ended:
                    {
                        e.Handled = true;
                        Android.Views.View v = ((HVScrollView)this.View).GetChildAt(0);

                        if (v != null && v.GetType() == typeof(LayerRelativeView))
                        {
                            int _fwidth = popover.expandableistView.Width;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// get the popover (gallery) view
        /// </summary>
        /// <returns>the popover gallery</returns>
        public PopoverExpandableListView GetPELV()
        {
            // Returns the gallery popover, or null if none has been created yet.
            return this.popover != null ? this.popover : null;
        }

        /// <summary>
        /// Counts the pattern layers currently on the canvas. The loop starts at child 1 to skip
        /// the backdrop, and a view counts only if it is exactly a LayerImageView whose item has
        /// IsPattern above 0. If the view is missing or is not the scroll view, the exception is
        /// caught and 0 is returned.
        /// </summary>
        private int GetPatternCount()
        {
            try
            {
                int nPatternCount = 0;
                Android.Views.View v = ((HVScrollView)this.View).GetChildAt(0);
                if (v != null && v.GetType() == typeof(LayerRelativeView))
                {
                    for (int c = 1; c < ((LayerRelativeView)v).ChildCount; c++)
                    {
                        Android.Views.View vt = ((LayerRelativeView)v).GetChildAt(c);
                        if (vt != null && vt.GetType() == typeof(LayerImageView)
                                && ((LayerImageView)(vt)).dItem != null
                                && ((LayerImageView)(vt)).dItem.IsPattern > 0)
                        {
                            nPatternCount++;
                        }
                    }
                }
                return nPatternCount;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Returns the child index of the last pattern layer. For example, children [backdrop,
        /// pattern, plain, pattern, handle] give 3. Since index 0 is always the backdrop, a result
        /// of 0 means there is no pattern layer, and the same 0 is returned on any exception.
        /// </summary>
        private int GetLastPatternPosition()
        {
            try
            {
                int nPatternCount = 0;
                Android.Views.View v = ((HVScrollView)this.View).GetChildAt(0);
                if (v != null && v.GetType() == typeof(LayerRelativeView))
                {
                    for (int c = 1; c < ((LayerRelativeView)v).ChildCount; c++)
                    {
                        Android.Views.View vt = ((LayerRelativeView)v).GetChildAt(c);
                        if (vt != null && vt.GetType() == typeof(LayerImageView)
                                && ((LayerImageView)(vt)).dItem != null
                                && ((LayerImageView)(vt)).dItem.IsPattern > 0)
                        {
                            // Later matches overwrite earlier ones, so the value ends as the
                            // highest matching index.
                            nPatternCount = c;
                        }
                    }
                }
                return nPatternCount;
            }
            catch { return 0; }
        }
    }
}
