/*
 * Adds the image-library, image-preview, edit-menu, gallery, zoom and background-rotation
 * behaviour to the design screen, mostly by building Android dialogs in code and sizing them from
 * the display metrics. The library flow runs in stages: ShowImageLibraryDialogWithProgress checks
 * reachability and shows a loading view, then ShowImageLibraryDialog lists the subcategories.
 * Picking a subcategory or submitting a search opens ShowHttpImageLibraryDialog, a grid of
 * matching objects. Picking a grid item leads on, through OnLibraryImageClick, toward
 * ShowHttpImageSelectedDialog, which downloads one image and offers to add it. A repeated
 * display-tier test (taller than 720 px with density above 2, or at most 720 px with density 2 or
 * more) widens most dialogs. DoZoom and RoateBackground act on the first child of the scroll view
 * and keep the zoom and dirty state in instance fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MonoCross.Droid;
using MonoCross.Navigation;
using ProPresenter;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
	{
        /// <summary>
        /// Downloads the remote image for lo unless a bitmap is passed in, then shows it in a
        /// dialog with add and cancel buttons. Every failure path shows the same alert with the
        /// object's name as its title, and most also dispose the loading view first.
        /// </summary>
        public void ShowHttpImageSelectedDialog(LandscapeObject lo, HttpImageGridView gv, HttpImageExpandableListView dlg, Bitmap bmp = null)
        {
            try
            {
                // A null object has no name, so the alert gets an empty title.
                if (lo == null)
                {
                    ProPresenter.App.ShowAlertDialog(string.Empty, "Unable to get image at this time.", false);
                    return;
                }
                if (String.IsNullOrEmpty(lo.RemoteImageUrl))
                {
                    ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
                    return;
                }

                // dialogimg is declared but never assigned or read afterwards.
                Android.Graphics.Drawables.BitmapDrawable dialogimg = null;
                byte[] resultBytes = null;
                // The download is tried twice: first with HttpClient using credentials and a 30
                // second timeout, then with WebClient if that produced nothing. A caller-supplied
                // bmp skips both.
                try
                {
                    //get the image and decode it, restricting a hard timeout of 30 seconds on the new client
                    if (resultBytes == null && bmp == null)
                    {
                        try
                        {
                            // The handler goes to the client with disposeHandler true, so
                            // disposing the client also releases the handler.
                            System.Net.Http.HttpClientHandler hcHandler = new System.Net.Http.HttpClientHandler();
                            if (hcHandler != null)
                            hcHandler.Credentials = new System.Net.NetworkCredential("<image-library-user>", "<image-library-password>");

                            using (var hc = new System.Net.Http.HttpClient(hcHandler, true))
                            {
                                if (hc != null)
                                {
                                    hc.Timeout = new System.TimeSpan(0, 0, 30);
                                    //don't keep connection alive
                                    hc.DefaultRequestHeaders.Add("Keep-Alive", "false");
                                    // The async download is blocked on with GetResult, so this
                                    // method stalls its calling thread until the bytes arrive or
                                    // the timeout ends.
                                    resultBytes = hc.GetByteArrayAsync(lo.RemoteImageUrl).GetAwaiter().GetResult();
                                }
                            }
                        }
                        catch (Exception hex)
                        {
                            // Any HttpClient failure is swallowed here, leaving resultBytes null
                            // so the WebClient fallback below runs.
                            string strrror = hex.Message;
                        }
                    }

                    if (bmp == null && resultBytes == null)
                    {
                        // The fallback runs with the proxy cleared and no credentials. A
                        // WebException it throws is handled by the catch below.
                        using (System.Net.WebClient w = new System.Net.WebClient())
                        {
                            if (w != null)
                            {
                                w.Proxy = null;
                                resultBytes = w.DownloadData(lo.RemoteImageUrl);
                            }
                        }
                    }

                    // Both downloads came back empty, so the preview stops here.
                    if (bmp == null && resultBytes == null)
                    {
                        ProPresenter.App.DisposeLoadingView();
                        ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
                        return;
                    }
                    // Decoding needs more than one byte. BitmapFactory can still return null for
                    // data it cannot decode, and the check after the try block catches that.
                    if (resultBytes != null && resultBytes.Length > 1)
                        bmp = BitmapFactory.DecodeByteArray(resultBytes, 0, resultBytes.Length);
                }
                catch (System.Net.WebException wex)
                {
                    ProPresenter.App.DisposeLoadingView();
                    if(wex.Message.Contains("404"))
                    {
                        ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image, please try again later.\nAn 'X' in the list means the image isn't available at this time.", false);
                    }
                    else 
                        ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
                    return;
                }

                if (bmp == null)
                {
                    ProPresenter.App.DisposeLoadingView();
                    ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
                    return;
                }

                // Height comes from the whole display, but the width is overwritten with half of
                // this fragment's view width. For example, a 1200 px wide view gives 600, or 900
                // on the dense tier below.
                int nDHeight = Resources.DisplayMetrics.HeightPixels;
                int nDWidth = Resources.DisplayMetrics.WidthPixels;
                nDWidth = this.View.Width;
                    nDWidth = nDWidth / 2;
                // Dense-tier test. A 1080 px tall screen at density 3 qualifies, and so does a 720
                // px one at density 2.
                if (((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) ||
                    (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2)))
                {
                    //set to full
                    nDWidth = (int)((float)this.View.Width * 0.75f);
                }

                try
                {
                    Android.Dialog.Section section = new Android.Dialog.Section(lo.Name);

                    ImageView img = new ImageView(this.View.Context);
                    img.SetAdjustViewBounds(false);
                    img.SetScaleType(ImageView.ScaleType.FitCenter);
                    img.SetBackgroundColor(Color.Transparent);

                    if (bmp != null)
                    {
                        // The bitmap is scaled against half the display height. If scaling returns
                        // null, the not-available drawable is shown instead of failing.
                        Bitmap bmpNew = InteractiveDesignActivity.GraphicsUtility.ScaleBitmapWithAspect(bmp, nDHeight / 2, false);
                        if (bmpNew != null)
                            img.SetImageBitmap(bmpNew);
                        else
                            img.SetImageResource(Resource.Drawable.ic_image_notavailable);
                    }
                    // The image cell is a quarter of the display height tall and half of nDWidth
                    // wide. For example, 1920 px tall with nDWidth 900 gives 450 by 480.
                    img.LayoutParameters = new RelativeLayout.LayoutParams(nDWidth / 2, nDHeight / 4);

                    // The image element receives the same 450 by 480 style size as the layout
                    // parameters above, so the two stay in step.
                    Android.Dialog.ImageViewElement ivetwo = new Android.Dialog.ImageViewElement(img, nDWidth / 2, nDHeight / 4, null);
                    Android.Dialog.ButtonElement b1 = new Android.Dialog.ButtonElement("Add Image To Design", Image_Item_Click);
                    Android.Dialog.ButtonElement b2 = new Android.Dialog.ButtonElement("Cancel", Item_Cancel);

                    // Order in the section is buttons first, then the image, so the buttons appear
                    // above the preview.
                    section.Add(b1);
                    section.Add(b2);
                    section.Add(ivetwo);

                    Android.Dialog.RootElement root = new Android.Dialog.RootElement("Add Image To Design");
                    root.Add(section);

                    // The Android.Dialog root and section are shown through a plain ListView via
                    // DialogAdapter, rather than through a dialog activity.
                    Android.Dialog.DialogAdapter da = new Android.Dialog.DialogAdapter(this.View.Context, root, null);
                    ListView lv = new ListView(this.View.Context);
                    lv.Adapter = da;
                    
                    // The loading view is removed before the dialog is posted, so the spinner does
                    // not overlap the preview.
                    ProPresenter.App.DisposeLoadingView();

                    // The dialog is created inside a posted action so that it runs on the view's
                    // UI thread after the current work.
                    this.View.Post(() =>
                    {

                        // The current object, bitmap, grid and category dialog are stored in
                        // instance fields. This keeps them available after this method returns,
                        // while the dialog is still open.
                        shownObject = lo;
                        shownBitmap = bmp;
                        shownGrid = gv;
                        shownCategories = dlg;
                        // RequestWindowFeature is called before SetContentView because Android
                        // rejects window features requested after content is set.
                        scrollDialog = new Android.App.Dialog(this.View.Context, Resource.Style.ImageDialog);
                        scrollDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
                        // Alpha 0 makes the window background fully transparent, so only the list
                        // content is visible.
                        scrollDialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Argb(0, 255, 255, 255)));

                        int nHeight = Resources.DisplayMetrics.HeightPixels;
                        // Width is two thirds of the display, or the full width on the dense tier.
                        // For example, a 1920 px wide display gives 1280.
                        int nWidth = Resources.DisplayMetrics.WidthPixels * 2 / 3;
                        if (((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) ||
                            (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2)))
                        {
                            //set to full
                            nWidth = Resources.DisplayMetrics.WidthPixels;
                        }
                        scrollDialog.Window.SetLayout(nWidth, nHeight);
                        lv.SetBackgroundColor(Color.Transparent);

                        scrollDialog.SetContentView(lv);
                        scrollDialog.SetFeatureDrawableResource(WindowFeatures.Title, Resource.Drawable.zoom);
                        scrollDialog.Window.SetGravity(GravityFlags.Fill);
                        scrollDialog.SetCanceledOnTouchOutside(true);
                        scrollDialog.SetCancelable(true);
                        scrollDialog.Show(); 
                    });
                }
                catch
                {
                    ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
                }
            }
            catch (System.Net.Http.HttpRequestException hex)
            {
                string strerr = hex.Message;
                ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
            }
        }
        /// <summary>
        /// Opens a grid of objects, found either by subcategory (when scat is not null) or by
        /// search text, limited to the zones enabled in settings. dlg is the category dialog that
        /// the grid's cancel button also closes.
        /// </summary>
        public void ShowHttpImageLibraryDialog(LandscapeSubCategory scat, string search, HttpImageExpandableListView dlg)
        {
            try
            {
                HttpImageGridView httpgrid = new HttpImageGridView(this.View.Context, this);
                // With neither a category nor a search term, no grid is shown and only the loading
                // view is disposed.
                if (httpgrid != null && (scat != null || !string.IsNullOrEmpty(search)))
                {
                    // Builds a comma-separated list of enabled zone numbers. For example, Zone1,
                    // Zone3 and Zone10 enabled gives "1,3,10". The comma is added only once
                    // something is already in the string, so the list never starts with a comma.
                    string strZones = String.Empty;
                    if (App.Settings.Zone1) strZones = strZones += "1";
                    if (App.Settings.Zone2)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "2";
                    }
                    if (App.Settings.Zone3)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "3";
                    }
                    if (App.Settings.Zone4)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "4";
                    }
                    if (App.Settings.Zone5)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "5";
                    }
                    if (App.Settings.Zone6)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "6";
                    }
                    if (App.Settings.Zone7)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "7";
                    }
                    if (App.Settings.Zone8)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "8";
                    }
                    if (App.Settings.Zone9)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "9";
                    }
                    if (App.Settings.Zone10)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "10";
                    }

                    List<ProPresenter.LandscapeObject> listSubcat = null;
                    // A category takes precedence over the search text. "50" is passed through to
                    // ObjectFinder unchanged.
                    if (scat != null)
                        listSubcat = ProPresenter.ObjectFinder.Instance.GetObjects(scat, strZones, "50");
                    else
                    if (!string.IsNullOrEmpty(search))
                        listSubcat = ProPresenter.ObjectFinder.Instance.GetObjects(search, strZones, "50");

                    string strTitle = string.Empty;
                    // Search results get an empty title, and the search text is passed to GetData
                    // separately.
                    if (scat != null) strTitle = scat.SubCategoryName;

                    httpgrid.GetData(listSubcat, strTitle, search);

                    httpgrid.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.White));

                    int nHeight = Resources.DisplayMetrics.HeightPixels;
                    int nWidthOne = Resources.DisplayMetrics.WidthPixels;
                    // The width starts at half of this fragment's view width and grows to three
                    // quarters on the dense tier. The window's X position is first set to that
                    // same width.
                    nWidthOne = this.View.Width;
                    nWidthOne = nWidthOne / 2;
                    if (((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) ||
                        (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2)))
                    {
                        nWidthOne = (int)((float)this.View.Width * 0.75f);
                    }
                    httpgrid.Window.SetLayout(nWidthOne, nHeight);
                    httpgrid.Window.Attributes.X = nWidthOne;
                    // X is moved to a quarter of the view width only when the display is taller
                    // than 750 px with density above 2. This is a narrower test than the width
                    // rule above, so a dense 720 px screen keeps the larger offset.
                    if (Resources.DisplayMetrics.HeightPixels > 750 && Resources.DisplayMetrics.Density > 2)
                    {
                        nWidthOne = (int)((float)this.View.Width * 0.25f);
                        httpgrid.Window.Attributes.X = nWidthOne;
                    }
                    httpgrid.Window.Attributes.Y = 0;

                    string strAllZones = strZones;
                    // The label collapses to "All Zones" only when all ten zones are on, in order.
                    // With none enabled the title shows empty parentheses.
                    if (strAllZones == "1,2,3,4,5,6,7,8,9,10") strAllZones = "All Zones";

                    httpgrid.SetTitle("Results - Selected Zones (" + strAllZones + ")");
                    httpgrid.SetCanceledOnTouchOutside(false);
                    httpgrid.SetCancelable(true);
                    // The tap position indexes both the adapter lookup and that result's
                    // SubCategoryList. Any exception, such as an index out of range, is swallowed,
                    // so the tap does nothing.
                    httpgrid.gridView.ItemClick += (object so, AdapterView.ItemClickEventArgs ie) =>
                    {
                        try
                        {
                            HttpCategories grid = null;
                            if (httpgrid.hila != null) grid = httpgrid.hila.GetSelectedProduct(ie.Position);
                            if (grid != null)
                            {
                                ProPresenter.LandscapeObject imgObject = grid.SubCategoryList[ie.Position];
                                if (imgObject != null)
                                {
                                    Toast.MakeText(this.View.Context, imgObject.Name + " Image ", ToastLength.Short).Show();
                                    // The grid and the category dialog are passed on so the next
                                    // step can work with or close both.
                                    OnLibraryImageClick(httpgrid, dlg, ie);
                                }
                            }
                        }
                        catch
                        {
                        }
                    };
                    // Exit closes only the grid and leaves the category list open for another
                    // choice.
                    httpgrid.httpexitButton.Click += (object sender, EventArgs e) =>
                    {
                        if (httpgrid != null) httpgrid.Dismiss();
                    };
                    // Cancel closes the category dialog and the grid together, ending the library
                    // flow.
                    httpgrid.httpcancelButton.Click += (object sender, EventArgs e) =>
                    {
                        if (dlg != null) dlg.Dismiss();
                        if (httpgrid != null) httpgrid.Dismiss();
                    };

                    // The grid is shown only when its hila adapter is not null after GetData.
                    if (httpgrid.hila != null) httpgrid.Show();
                }
            }
            catch
            {
                ProPresenter.App.DisposeLoadingView();
            }
            // The loading view is disposed on every path, so on failure this runs both in the
            // catch and here.
            ProPresenter.App.DisposeLoadingView(); 
        }
        /// <summary>
        /// Entry point for the image library. The reachability check runs first, and the dialog
        /// build is deferred.
        /// </summary>
        public void ShowImageLibraryDialogWithProgress()
        {
            // Reachability is tested against the host google.com using the last stored activity
            // context. When it fails, the loading view is removed and an alert is shown instead of
            // the library.
            if (!App.IsReachable("google.com", (Android.App.Activity)App._lastcontext))
            {
                ProPresenter.App.DisposeLoadingView();
                ProPresenter.App.ShowAlertDialog("No Internet Access or Server Unavailable", "No Internet access on this device or can't connect to the server.\nPlease check the connection of your device to the Internet and try again.", false);
            }
            else
            {
                try
                {
                    // The loading view is requested on the UI thread. The dialog build is then
                    // posted 1000 ms later on the view's queue, so the loading request is queued
                    // ahead of the database and dialog work.
                    Activity.RunOnUiThread(() =>
                    { 
                        App.ShowLoadingView("Gathering image library data, please wait...", this.View.Context); 
                    });

                    this.View.PostDelayed(() =>
                    {
                        ShowImageLibraryDialog(false);
                    }, 1000); 
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Builds the category dialog from the local object database. bSkipCheck bypasses the
        /// GetMobileDatabase call.
        /// </summary>
        public void ShowImageLibraryDialog(bool bSkipCheck = false)
        {
            try
            {
                // If GetMobileDatabase returns false, the loading view is disposed on the UI
                // thread and nothing is shown. An exception thrown by the check is swallowed, and
                // the dialog is still built.
                if (!bSkipCheck)
                    if (!MainActivity.GetMobileDatabase(Activity, this.View, this, false))
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            ProPresenter.App.DisposeLoadingView();
                        });
                        return;
                    }
            }
            catch
            {
            }

            try
            {
                var httppopup = new HttpImageExpandableListView(this.View.Context, this);
                if (httppopup != null)
                {
                    List<HttpCategories> httpimglist = new List<HttpCategories>();
                    List<ProPresenter.LandscapeCategory> listMain = ProPresenter.ObjectFinder.Instance.GetCategoryList(false);
                    // The flat list is built by walking each category's subcategories. Only
                    // subcategories with at least one object are kept, each tagged with its parent
                    // category name and the IDs that the child-click handler needs later.
                    for (int i = 0; i < listMain.Count; i++)
                    {
                        string strCategory = listMain[i].CategoryName;
                        List<ProPresenter.LandscapeSubCategory> listSub = ProPresenter.ObjectFinder.Instance.GetSubCategoryList(listMain[i].Id);
                        for (int j = 0; j < listSub.Count; j++)
                        {
                            if (listSub[j].Count > 0)
                            {
                                HttpCategories hct = new HttpCategories();
                                hct.Category = strCategory;
                                hct.SubCategory = listSub[j].SubCategoryName;
                                hct.ObjectCount = listSub[j].Count;
                                hct.CategoryID = listSub[j].CategoryId;
                                hct.SubcategoryID = listSub[j].SubCategoryId;
                                httpimglist.Add(hct);
                            }
                        }
                    }

                    // A row height of 18.75 percent of the display height is passed to GetData.
                    // For example, 1600 px gives 300.
                    var metrics = Resources.DisplayMetrics;
                    float hhi = metrics.HeightPixels;
                    hhi = (int)(hhi * 0.1875f);

                    //have to set early in case there is lag in the db call
                    httppopup.GetData(httpimglist, (int)hhi);
                    httppopup.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.White));

                    httppopup.expandableistView.Alpha = 20;
                    httppopup.Window.Attributes.Alpha = 20;

                    int nHeight = Resources.DisplayMetrics.HeightPixels;
                    int nWidthOne = Resources.DisplayMetrics.WidthPixels;
                    // Sizing matches the grid dialog. For example, with a 1200 px wide view the
                    // window is 600 wide at X 600 normally, or 900 wide at X 300 on the dense
                    // tier.
                    nWidthOne = this.View.Width;
                    nWidthOne = nWidthOne / 2;
                    if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) ||
                        (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
                    {
                        nWidthOne = (int)((float)this.View.Width * 0.75f);
                    }
                    httppopup.Window.SetLayout(nWidthOne, nHeight);
                    httppopup.Window.Attributes.X = nWidthOne;
                    if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) ||
                        (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
                    {
                        nWidthOne = (int)((float)this.View.Width * 0.25f);
                        httppopup.Window.Attributes.X = nWidthOne;
                    }
                    httppopup.Window.Attributes.Y = 0;

                    // Same zone list as in ShowHttpImageLibraryDialog. It is used here only for
                    // the title.
                    string strZones = String.Empty;
                    if (App.Settings.Zone1) strZones = strZones += "1";
                    if (App.Settings.Zone2)
                    {
                        if(strZones.Length > 0) strZones += ","; strZones += "2";
                    }
                    if (App.Settings.Zone3)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "3";
                    }
                    if (App.Settings.Zone4)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "4";
                    }
                    if (App.Settings.Zone5)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "5";
                    }
                    if (App.Settings.Zone6)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "6";
                    }
                    if (App.Settings.Zone7)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "7";
                    }
                    if (App.Settings.Zone8)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones += "8";
                    }
                    if (App.Settings.Zone9)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones +="9";
                    }
                    if (App.Settings.Zone10)
                    {
                        if (strZones.Length > 0) strZones += ","; strZones +="10";
                    }

                    string strAllZones = strZones;
                    if (strAllZones == "1,2,3,4,5,6,7,8,9,10") strAllZones = "All Zones";

                    httppopup.SetTitle("Add Image From Library  Selected Zones(" + strAllZones + ")");
                    httppopup.SetCanceledOnTouchOutside(false);
                    httppopup.SetCancelable(true);
                    // The selected row comes from the adapter's own selection, not from the
                    // event's group and child positions. Its IDs and name are copied into a new
                    // LandscapeSubCategory so the grid can query by subcategory.
                    httppopup.expandableistView.ChildClick += (object sender, ExpandableListView.ChildClickEventArgs e) =>
                    {
                        HttpCategories row = null;
                        if (httppopup.iela != null) row = httppopup.iela.GetSelectedProduct();
                        if (row != null)
                        {
                            try
                            {
                                Toast.MakeText(this.View.Context, row.SubCategory, ToastLength.Short).Show();
                                LandscapeSubCategory scat = new LandscapeSubCategory();
                                scat.CategoryId = row.CategoryID;
                                scat.SubCategoryId = row.SubcategoryID;
                                scat.SubCategoryName = row.SubCategory;

                                // httppopup is passed as dlg so the grid's cancel button can close
                                // this dialog as well.
                                ShowHttpImageLibraryDialog(scat, string.Empty, httppopup);
                            }
                            catch
                            {
                            }
                        }

                    };

                    // Marking the event handled and clearing focus hides the keyboard. The search
                    // then runs with a null category, so the grid queries by text.
                    httppopup.searchView.QueryTextSubmit += (object s, SearchView.QueryTextSubmitEventArgs e) =>
                    {
                        try
                        {
                            Toast.MakeText(this.View.Context, "Searched for: " + e.Query, ToastLength.Short).Show();
                            e.Handled = true;
                            httppopup.searchView.ClearFocus();
                            ShowHttpImageLibraryDialog(null, e.Query, httppopup);
                        }
                        catch
                        {

                        }
                    };

                    // Exit closes only this dialog. A grid that is already open stays open.
                    httppopup.exitButton.Click += (object sender, EventArgs e) =>
                    {
                        if(httppopup != null) httppopup.Dismiss();
                    };
                    if (httppopup != null) httppopup.Show();
                }
            }
            catch
            {
                ProPresenter.App.DisposeLoadingView();
            }
            ProPresenter.App.DisposeLoadingView();
        }
        /// <summary>
        /// Shows a right-aligned list of edit choices. Positions 0 to 2 set nReturn to 1 to 3, and
        /// Cancel sets it to 0. Every choice closes the dialog.
        /// </summary>
        public void PresentEditOptions(int nReturn)
        {
            this.View.Post(() =>
            {
                Android.App.Dialog edialog = new Android.App.Dialog(this.View.Context, Android.Resource.Style.Theme);
                ListView listview = new ListView(this.View.Context);

                // The order of names must match the switch cases below.
                string[] names = { "Edit Quantity", "Edit Price", "Edit Size", "Cancel" };
                ArrayAdapter<string> adapter = new ArrayAdapter<string>(this.View.Context, Android.Resource.Layout.SimpleListItem1, Android.Resource.Id.Text1, names);

                listview.Adapter = adapter;
                listview.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
                {
                    switch (e.Position)
                    {
                        case 0:
                            nReturn = 1;
                            break;
                        case 1:
                            nReturn = 2;
                            break;
                        case 2:
                            nReturn = 3;
                            break;
                        case 3:
                            nReturn = 0;
                            edialog.Dismiss();
                            break;
                    }
                    edialog.Dismiss();
                };

                edialog.SetTitle("Edit Quantity, Price, Size");
                // A left icon is requested here and its drawable is set after SetContentView.
                edialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                edialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));

                int nHeight = Resources.DisplayMetrics.HeightPixels;
                // The width is a third of the display width, or half on the dense tier. For
                // example, 1920 px gives 640, or 960. The height is the full display height.
                int nWidthOne = Resources.DisplayMetrics.WidthPixels / 3;

                if((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) ||
                    (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
                {
                    nWidthOne = Resources.DisplayMetrics.WidthPixels / 2;
                }
                edialog.Window.SetLayout(nWidthOne, nHeight);

                // Alpha 235 keeps the list almost opaque over the transparent window.
                listview.SetBackgroundColor(Color.Argb(235, 200, 200, 200));

                edialog.SetContentView(listview);
                
                edialog.SetFeatureDrawableResource(WindowFeatures.LeftIcon, Resource.Drawable.brush);
                edialog.Window.SetGravity(GravityFlags.Right | GravityFlags.CenterVertical);
                edialog.SetCanceledOnTouchOutside(true);
                edialog.SetCancelable(true);
                edialog.Show();

            });
        }
        /// <summary>
        /// Toggles the gallery popover, first clearing any selected design object along with its
        /// handle and icon.
        /// </summary>
        public void ShowGallery()
        {
            if (selectedView != null)
            {
                // The tools are dismissed before the selection is dropped, so no tool view is left
                // bound to a cleared selection.
                selectedView.DismissTools();
                selectedView = null;
                if (handleView != null)
                {
                    handleView.Visibility = ViewStates.Gone;
                    handleView.Enabled = false;
                }
                MainActivity.HideObjectIcon();
            }
            if (popover != null)
            {
                // A popover whose window reports floating or active is closed. Otherwise it is
                // restyled, sized to fGalleryWidth by the view height, and shown, so repeated
                // calls alternate between showing and hiding it.
                if (popover.Window.IsFloating || popover.Window.IsActive)
                {
                    popover.Dismiss();
                }
                else
                {
                    popover.Window.SetBackgroundDrawableResource(Resource.Drawable.pop_up2);
                    popover.expandableistView.Alpha = 255;
                    popover.Window.Attributes.Alpha = 60;
                    // The view height is recorded in nViewHeight before the window is laid out
                    // from it.
                    nViewHeight = this.View.Height;
                    popover.Window.SetLayout((int)fGalleryWidth, this.View.Height);
                    // Y offsets the window by the gap between the display height and the view
                    // height.
                    popover.Window.Attributes.Y = nDisplayHeight - this.View.Height;
                    popover.Show();
                }
            }
        }
		/// <summary>
		/// Delegates to the activity's back handling.
		/// </summary>
		public void DoBackKey()
		{
            Activity.OnBackPressed();
        }
        /// <summary>
        /// Steps the zoom through 1.0, 1.5, 2.0 and 2.5, then back to 1.0, using fLastZoomFactor
        /// and bIsZoomed as the shared state. The layer is resized, translated and scaled to match.
        /// </summary>
        public void DoZoom(bool bFromPinch = false)
        {
            try
            {
                if (this.View == null) return;
                // Assumes the fragment view is an HVScrollView whose first child is the design
                // layer. Any other layout does nothing, and a failed cast is swallowed by the
                // catch.
                View view = ((HVScrollView)this.View).GetChildAt(0);
                if (view != null && view.GetType() == typeof(LayerRelativeView))
                {
                    // A saved factor outside the four known steps, or one that disagrees with
                    // bIsZoomed, matches no branch. In that case the view is reset to that factor
                    // with no translation.
                    float fZoomFactor = fLastZoomFactor;
                    string str = "Zoomed to 100 Percent";

                    int nCenterOffset = 0;

                    float fMultiplier = 0f;
                    float fXOffset = 0, fYOffset = 0;
                    // Reset to 100 percent. Half the base height is added to the layout height,
                    // and with zero translation and multiplier the scroll goes back to the left
                    // edge.
                    if (bIsZoomed && fZoomFactor == 2.5f)
                    {
                        fZoomFactor = 1f;
                        nCenterOffset = (int)(fBaseHeight/2);
                        bIsZoomed = false;
                        fLastZoomFactor = 1f;
                    }
                    else 
                    if (bIsZoomed && fZoomFactor == 2.0f)
                    {
                        fZoomFactor = 2.5f;
                        fMultiplier = 0.75f;
                        // The translation is the display size times the factor times the
                        // multiplier. For example, a 1000 px wide display at 2.5 moves 1875 px on
                        // X.
                        fXOffset = (nDisplayWidth * fZoomFactor) * fMultiplier;
                        fYOffset = (nDisplayHeight * fZoomFactor) * fMultiplier;
                        fLastZoomFactor = 2.5f;
                        str = "Zoomed to 250 Percent";
                    }
                    else 
                    if (bIsZoomed && fZoomFactor == 1.5f)
                    {
                        fZoomFactor = 2.0f;
                        fMultiplier = 0.5f;
                        fXOffset = (nDisplayWidth * fZoomFactor )* fMultiplier;
                        fYOffset = (nDisplayHeight * fZoomFactor) * fMultiplier;
                        fLastZoomFactor = 2.0f;
                        str = "Zoomed to 200 Percent";
                    }
                    else 
                    if (!bIsZoomed && fZoomFactor == 1.0f)
                    {
                        // From 100 percent: 1000 px of display width gives a 1500 px wide layer
                        // translated 375 px (1000 × 1.5 × 0.25).
                        fZoomFactor = 1.5f;
                        fMultiplier = 0.25f;
                        fXOffset = (nDisplayWidth * fZoomFactor) * fMultiplier;
                        fYOffset = (nDisplayHeight * fZoomFactor) * fMultiplier;
                        bIsZoomed = true;
                        fLastZoomFactor = 1.5f;
                        str = "Zoomed to 150 Percent";
                    }
     
                    // The layout size grows with the factor, so the scroll view can reach the
                    // enlarged content.
                    view.LayoutParameters = new Android.Widget.FrameLayout.LayoutParams((int)(nDisplayWidth * fZoomFactor), (int)(nDisplayHeight * fZoomFactor) + nCenterOffset);
                    view.TranslationX = fXOffset;
                    view.TranslationY = fYOffset;
                    view.ScaleX = fZoomFactor;
                    view.ScaleY = fZoomFactor;
                    // Scrolling is posted so it runs after the new layout parameters are applied.
                    this.View.Post(() =>
                    {
                        int nScrollOffset = (int)(fBaseHeight / 2);
                        // Vertical scroll is half the base height, unless the zoomed base height
                        // is still shorter than the display or the zoom is back at 1.
                        if ((fLastZoomFactor * fBaseHeight) < nDisplayHeight || fZoomFactor == 1)
                            nScrollOffset = 0;

                        this.View.ScrollTo((int)(nDisplayWidth * fMultiplier), nScrollOffset);
                    });
  
                    // Pinch-driven zooms skip the toast so that it does not repeat during a
                    // gesture.
                    if (!bFromPinch)
                    Toast.MakeText(this.View.Context, str, ToastLength.Short).Show();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rotates the background image in place. It renders the layer's first ImageView from its
        /// drawing cache, rotates and scales it, swaps in the result, refits its size and centre,
        /// and marks the design as changed.
        /// </summary>
        public void RoateBackground(int nRotation)
        {
            if (this.View == null) return;
            View view = ((HVScrollView)this.View).GetChildAt(0);
            if (view != null && view.GetType() == typeof(LayerRelativeView))
            {
                try
                {
                    // When no cached bitmap is available, the rotation is abandoned without
                    // changes.
                    var bitmap = ((ImageView)((LayerRelativeView)view).GetChildAt(0)).GetDrawingCache(false);
                    if (bitmap == null) return;
                    int nH = ((ImageView)((LayerRelativeView)view).GetChildAt(0)).Height;
                    int nW = ((ImageView)((LayerRelativeView)view).GetChildAt(0)).Width;
                    // The current view size and the rotation are passed to ScaleBitmapXY. The
                    // cached source is recycled only once a new bitmap exists, so a failed scale
                    // leaves the current image intact.
                    Bitmap newBitmap = InteractiveDesignActivity.GraphicsUtility.ScaleBitmapXY(bitmap, nW, nH, true, nRotation);
                    Bitmap bm = null;
                    if (newBitmap != null && bitmap != null && bitmap.IsRecycled == false)
                    {
                        bitmap.Recycle();
                        bitmap.Dispose();
                        bitmap = null;
                    }
                    if (newBitmap != null)
                    {
                        // The result is copied to a mutable RGB_565 bitmap and the intermediate is
                        // recycled. The view ends up holding only the 16-bit copy.
                        bm = newBitmap.Copy(Android.Graphics.Bitmap.Config.Rgb565, true); ;
                        if (newBitmap != null)
                        {
                            newBitmap.Recycle();
                            newBitmap.Dispose();
                            newBitmap = null;
                        }
                    }
                    else return;
                    if (bm == null) return;

                    // The old drawable and drawing cache are released, and the image is cleared,
                    // before collection is requested on both the .NET and Java runtimes. This
                    // frees memory before the new bitmap is attached.
                    if (((ImageView)((LayerRelativeView)view).GetChildAt(0)).Drawable != null)
                    {
                        ((ImageView)((LayerRelativeView)view).GetChildAt(0)).Drawable.Dispose();
                        ((ImageView)((LayerRelativeView)view).GetChildAt(0)).DestroyDrawingCache();
                    }

                    ((ImageView)((LayerRelativeView)view).GetChildAt(0)).SetImageBitmap(null);
                    // System.GC.Collect(1) collects generations 0 and 1 on the .NET side.
                    System.GC.Collect(1);
                    Java.Lang.JavaSystem.Gc();
                    ((ImageView)((LayerRelativeView)view).GetChildAt(0)).SetImageBitmap(bm);

                    //resize the new rotated image
                    
                    float fXSizeChange = (float)nH/ (float)bm.Height;
                    double db = System.Math.Round((double)fXSizeChange, 3, MidpointRounding.ToEven);
                    fXSizeChange = (float)db;

                    int nNewWidth = (int)System.Math.Round((double)(fXSizeChange * bm.Width));
                    int nNewHeigth = (int)System.Math.Round((double)(fXSizeChange * bm.Height));

                    ((ImageView)((LayerRelativeView)view).GetChildAt(0)).LayoutParameters = new Android.Widget.RelativeLayout.LayoutParams(nNewWidth, nNewHeigth);
                    // The image is centred horizontally on the display. For example, a 1920 px
                    // wide display with 1067 px of image gives an X of 426. The value is kept in
                    // nViewXOffset.
                    nViewXOffset = (Resources.DisplayMetrics.WidthPixels - nNewWidth) / 2;
                    ((ImageView)((LayerRelativeView)view).GetChildAt(0)).SetX(nViewXOffset);
                    // The flags mark the design and its background as changed and not yet saved.
                    bIsDirty = true;

                    bDidSave = false;

                    bIsBackgroundDirty = true;
                }
                catch
                {
                }
            }
        }
    }
}
