/*
 * Lets the user pick a background photo for the design canvas, and share or save the finished
 * design. ShowCameraDialog offers camera or gallery: TakePicture picks an output file and keeps it
 * in App._Camerafile, while SelectPicture opens an image chooser. Both results return through
 * OnActivityResult, which finds the image file, reads its orientation, scales it to the canvas
 * height, installs it in the canvas's background ImageView and centres it. ShowSendDesignDialog
 * and SaveProjectThumbnail both render the project through BuildProjectImage and write JPEG or PNG
 * files, then broadcast a media scan for them.
 */
using System;
using Android.OS;
using Android.Views;
using MonoCross.Droid;
using ProPresenter;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Database;
using Android.Media;
using Android.Provider;
using Java.IO;
using System.Threading;
using System.IO;
using System.Text;
using MonoCross.Utilities.Serialization;
using Android.App;
using Android.Graphics.Drawables;
using MonoCross.Utilities;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        /// <summary>
        /// Handles the results of both picture requests. Only an Ok result with TAKE_PICTURE or
        /// SELECT_PICTURE is processed; any other result changes nothing beyond clearing
        /// App.bUseCamera. Errors while loading or placing the image are swallowed, and the
        /// new-project tips below run whether or not the image was installed.
        /// </summary>
        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Cleared on every result, pairing with TakePicture, which sets it just before
            // launching the camera.
            App.bUseCamera = false;
            base.OnActivityResult(requestCode, resultCode, data);

            if ((int)resultCode == (int)Result.Ok && (requestCode == TAKE_PICTURE || requestCode == SELECT_PICTURE))
            {
                try
                {
                    // The view may be gone by the time the result arrives; returning here also
                    // skips the new-project tips further down.
                    if (View == null)
                        return;

                    // The scroll view's first child is the layered canvas, and that canvas's child
                    // 0 is the ImageView used as the background throughout this method.
                    var vv = ((HVScrollView)View).GetChildAt(0);
                    // An exact type match is required, so a subclass of LayerRelativeView would
                    // not pass.
                    if (vv.GetType() == typeof(LayerRelativeView))
                    {
                        Bitmap bitmap = null;
                        ExifInterface exif = null;
                        // sOrient holds the EXIF orientation as text and orientation holds it as a
                        // number, with -1 meaning not found; later the text value wins when both
                        // are set.
                        string sOrient = string.Empty;
                        int orientation = -1;
     
                        // A gallery pick carries a URI in DataString; when it is missing or empty,
                        // only the camera branch below can supply a bitmap.
                        if (data != null && (!string.IsNullOrEmpty(data.DataString)))
                        {
                            if (data != null)
                            {
                                string sfile = string.Empty;

                                // First attempt: ask the content resolver for the file-path column
                                // of the returned URI, and keep the path only if File.Exists
                                // confirms it.
                                string[] Proj = { MediaStore.Images.ImageColumns.Data };
                                Android.Database.ICursor cursor = View.Context.ContentResolver.Query(Android.Net.Uri.Parse(data.DataString), Proj, null, null, null);
                                if (cursor != null && cursor.Count > 0)
                                {
                                    cursor.MoveToFirst();
                                    int columnIndex = cursor.GetColumnIndex(MediaStore.Images.ImageColumns.Data);
                                    if (columnIndex >= 0)
                                        sfile = cursor.GetString(columnIndex);

                                    // An empty or stale path is reset to empty so that the
                                    // fallback lookup below runs.
                                    if (!System.IO.File.Exists(sfile))
                                        sfile = string.Empty;
                                }
                                cursor?.Close();
                                if (string.IsNullOrEmpty(sfile))
                                {
                                    // Second attempt: query all columns and treat column 0 as a
                                    // document id. An id such as image:42 is cut to 42 by taking
                                    // the part after the first colon, then looked up by id in the
                                    // external images table to get its file path.
                                    Android.Database.ICursor cur = View.Context.ContentResolver.Query(Android.Net.Uri.Parse(data.DataString),  null, null, null, null);
                                    if (cur != null && cur.Count > 0)
                                    {
                                        cur.MoveToFirst();
                                        string document_id = cur.GetString(0);
                                        if (!string.IsNullOrEmpty(document_id))
                                        {
                                            if (document_id.Contains(":"))
                                                document_id = document_id.Split(':')[1];
                                            cur.Close();

                                            // The id is bound to the ? placeholder as a selection
                                            // argument rather than concatenated into the query.
                                            cur = View.Context.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, null, MediaStore.Images.Media.InterfaceConsts.Id + " = ? ", new string[] { document_id }, null);
                                            if (cur != null && cur.Count > 0)
                                            {
                                                cur.MoveToFirst();
                                                int columnIndex = cur.GetColumnIndex(MediaStore.Images.ImageColumns.Data);
                                                if (columnIndex >= 0)
                                                {
                                                    sfile = cur.GetString(columnIndex);
                                                    if (!System.IO.File.Exists(sfile))
                                                        sfile = string.Empty;
                                                }
                                                cur.Close();
                                            }
                                        }
                                    }
                                    cur?.Close();
                                }
                                // With a real file path the image is decoded already reduced
                                // toward a target size; otherwise the whole bitmap is read through
                                // the content resolver at full size.
                                if (!string.IsNullOrEmpty(sfile))
                                {
                                    int targetW = Resources.DisplayMetrics.WidthPixels;
                                    int targetH = Resources.DisplayMetrics.HeightPixels;
                                    int displayWidth = Resources.DisplayMetrics.WidthPixels;
                                    int displayHeight = Resources.DisplayMetrics.HeightPixels;
                                    // The target is 90 percent of the screen in each direction, so
                                    // a 1080 by 2340 display gives 972 by 2106. If either value
                                    // ends up below 1, a fixed fallback size is used instead.
                                    if (displayWidth > 0)
                                    {
                                        targetW = (int)(displayWidth * 0.9f);
                                        targetH = (int)(displayHeight * 0.9f);
                                    }
                                    if (targetW < 1 || targetH < 1)
                                    {
                                        targetW = 2064;
                                        targetH = 1548;
                                    }

                                    bitmap = GraphicsUtility.LoadAndResizeBitmap(sfile, targetW, targetH,true);
                                }
                                else
                                    bitmap = MediaStore.Images.Media.GetBitmap(View.Context.ContentResolver, Android.Net.Uri.Parse(data.DataString));
                                // Orientation is looked up only once a bitmap exists, and a
                                // failure there cannot discard the bitmap.
                                if (bitmap != null)
                                {
                                    try
                                    {
                                        // In the content-URI case sfile is empty, so EXIF is read
                                        // from the URI's path component instead. If that path is
                                        // not a readable file, ExifInterface throws and the catch
                                        // below keeps whatever values were set.
                                        if(!System.IO.File.Exists(sfile))
                                             sfile = Android.Net.Uri.Parse(data.DataString).Path;
                                        exif = new ExifInterface(sfile);
                                        orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, -1);
                                        sOrient = exif.GetAttribute(ExifInterface.TagOrientation);
                                        // When EXIF gives no orientation, the media store's
                                        // orientation column, which is in degrees, is mapped to
                                        // the matching EXIF code: 180 to 3, 90 to 6, 270 to 8 and
                                        // 0 to 0. Any other degree value leaves sOrient as it was.
                                        if (string.IsNullOrEmpty(sOrient) || orientation == -1)
                                        {
                                            string[] projection = new string[] { "orientation" };
                                            Android.Database.ICursor orientcursor = View.Context.ContentResolver.Query(Android.Net.Uri.Parse(data.DataString), projection, null, null, null);
                                            if (orientcursor != null && orientcursor.Count > 0)
                                            {
                                                orientcursor.MoveToFirst();
                                                int ord = orientcursor.GetInt(0);
                                                if (ord == 0)
                                                    sOrient = "0";
                                                if (ord == 180)
                                                    sOrient = "3";
                                                if (ord == 90)
                                                    sOrient = "6";
                                                if (ord == 270)
                                                    sOrient = "8";
                                            }
                                            orientcursor?.Close();
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        // Orientation lookup failures are not fatal; the bitmap is
                                        // still used with whatever orientation values were set
                                        // before the exception.
                                        string smsg = ex.Message;
                                    }
                                }
                            }
                        }
                        // Camera fallback: reached when no bitmap came from a URI, for example
                        // when the capture app returned no data and wrote the photo to the file
                        // TakePicture chose.
                        if (bitmap == null && App._Camerafile != null)
                        {


                            // The media-scan broadcast asks the system to index the captured file.
                            Android.Net.Uri contentUri = Android.Net.Uri.FromFile(App._Camerafile);
                            View.Context.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, contentUri));


                            // Same 90-percent target rule, with the same fixed fallback, as the
                            // gallery branch.
                            int targetW = Resources.DisplayMetrics.WidthPixels;
                            int targetH = Resources.DisplayMetrics.HeightPixels;
                            int displayWidth = Resources.DisplayMetrics.WidthPixels;
                            int displayHeight = Resources.DisplayMetrics.HeightPixels;
                            if (displayWidth > 0)
                            {
                                targetW = (int)(displayWidth * 0.9f);
                                targetH = (int)(displayHeight * 0.9f);
                            }
                            if (targetW < 1 || targetH < 1)
                            {
                                targetW = 2064;
                                targetH = 1548;
                            }
                            bitmap = GraphicsUtility.LoadAndResizeBitmap(App._Camerafile.AbsolutePath, targetW, targetH, true);
                            // Only the text tag is read here and orientation stays -1, so
                            // nViewOrient comes from this string or defaults to 1.
                            exif = new Android.Media.ExifInterface(App._Camerafile.AbsolutePath);
                            sOrient = exif.GetAttribute(ExifInterface.TagOrientation);
                            // Clearing the reference keeps a later result that yields no bitmap
                            // from reloading this old capture.
                            App._Camerafile = null;
                        }
                        // A missing or zero-sized decode is treated as no image, and the current
                        // background stays untouched.
                        if (bitmap != null && bitmap.Width > 0 && bitmap.Height > 0)
                        {
                            // The back-image dimensions are recorded only when not already set, so
                            // the first image loaded fixes them and later replacements leave them
                            // alone.
                            if (nBackImageWidth < 1)
                                nBackImageWidth = bitmap.Width;
                            if (nBackImageHeight < 1)
                                nBackImageHeight = bitmap.Height;
                            // 1 is the EXIF value for unrotated. A text value takes precedence
                            // over the numeric one; non-numeric text makes Convert.ToInt32 throw,
                            // the outer catch absorbs it, and the background is left as it was.
                            int nViewOrient = 1;

                            if (!string.IsNullOrEmpty(sOrient))
                            {
                                nViewOrient = System.Convert.ToInt32(sOrient);
                            }
                            else if (orientation != -1)
                            {
                                nViewOrient = orientation;
                            }

                            //resize to match background size
                            int nNewW = (((LayerRelativeView)vv).GetChildAt(0)).Height * bitmap.Width / bitmap.Height;
                            // The width is scaled so the image keeps its aspect ratio at the
                            // background view's current height, multiplying before dividing to
                            // keep integer precision. With a view 1000 high and a 1600 by 1200
                            // bitmap, nNewW is 1000 * 1600 / 1200 = 1333. The orientation code is
                            // passed along with the size.
                            Bitmap scaledBitmap = GraphicsUtility.ScaleBitmapXY(bitmap, nNewW,
                                ((LayerRelativeView)vv).GetChildAt(0).Height, true, nViewOrient);
                            if (bitmap != null)
                            {
                                // Recycle frees the source's pixel memory now that the scaled copy
                                // exists; from here on only scaledBitmap is used.
                                bitmap.Recycle();
                                bitmap.Dispose();
                                bitmap = null;
                            }

                            // For any orientation code above 1, the result is copied into RGB_565,
                            // a 16-bit format without alpha. The copy replaces scaledBitmap and
                            // each intermediate is recycled; every copy is requested as mutable.
                            if (nViewOrient > 1 && scaledBitmap != null)
                            {
                                Bitmap b = scaledBitmap.Copy(Bitmap.Config.Rgb565, true); 
                                if (b != null && b.Width > 0 && b.Height > 0)
                                {
                                    if (scaledBitmap != null)
                                    {
                                        scaledBitmap.Recycle();
                                        scaledBitmap.Dispose();
                                        scaledBitmap = null;
                                    }
                                    scaledBitmap = b.Copy(Bitmap.Config.Rgb565, true);

                                    if (b != null)
                                    {
                                        b.Recycle();
                                        b.Dispose();
                                        b = null;
                                    }
                                }
                            }
                            // Before the new bitmap is set, the old drawing cache and drawable are
                            // released and the ImageView is cleared.
                            if (scaledBitmap != null)
                            {
                                //clear
                                Bitmap rbm = ((LayerRelativeView)vv).GetChildAt(0).GetDrawingCache(false);
                                if (rbm != null && !rbm.IsRecycled)
                                {
                                    rbm.Recycle();
                                    rbm.Dispose();
                                    rbm = null;
                                }
                                // The drawable is disposed and the cache destroyed only when a
                                // drawable is present; SetImageBitmap(null) then detaches the old
                                // image in every case.
                                if (((ImageView)((LayerRelativeView)vv).GetChildAt(0)).Drawable != null)
                                {
                                    ((ImageView)((LayerRelativeView)vv).GetChildAt(0)).Drawable.Dispose();
                                    ((LayerRelativeView)vv).GetChildAt(0).DestroyDrawingCache();    
                                }
                                ((ImageView)((LayerRelativeView)vv).GetChildAt(0)).SetImageBitmap(null);
                                // A managed collection of generations 0 and 1, followed by a Java
                                // collection request, gives both runtimes a chance to reclaim the
                                // released bitmaps before the new one is attached.
                                System.GC.Collect(1);
                                Java.Lang.JavaSystem.Gc();

                                ((ImageView)((LayerRelativeView)vv).GetChildAt(0)).SetAdjustViewBounds(true);
                                ((ImageView)((LayerRelativeView)vv).GetChildAt(0)).SetImageBitmap(scaledBitmap);
                                ((ImageView)((LayerRelativeView)vv).GetChildAt(0)).SetAdjustViewBounds(false);


                                // Recomputed from scaledBitmap's own dimensions, which may differ
                                // from the requested nNewW. For example, height 1000 and a 1333 by
                                // 1000 bitmap give width 1333; with App.nAppViewWidth 1080 the
                                // offset is (1080 - 1333) / 2 = -126, truncated toward zero, so
                                // the image overhangs both edges about equally.
                                int newimgwidth = (((LayerRelativeView)vv).GetChildAt(0)).Height * scaledBitmap.Width / scaledBitmap.Height;
                                ((LayerRelativeView)vv).GetChildAt(0).LayoutParameters = new RelativeLayout.LayoutParams(newimgwidth,
                                    ((LayerRelativeView)vv).GetChildAt(0).Height);

                                nViewXOffset = (App.nAppViewWidth - newimgwidth) / 2;
                                ((LayerRelativeView)vv).GetChildAt(0).SetX(nViewXOffset);

                                // Marks the project as changed and unsaved, and flags the
                                // background separately as changed.
                                bIsDirty = true;
                                bDidSave = false;
                                bIsBackgroundDirty = true;

                                //start zoomed with background
                                fLastZoomFactor = 2.5f;
                                // The design opens zoomed in; the 2.5 factor and the zoomed flag
                                // are set before DoZoom(false) is called.
                                bIsZoomed = true;
                                DoZoom(false);
                                // Invalidate redraws the canvas with the new background.
                                View.Invalidate();
                                StartAdMob(View);
                            }
                        }
                    }
                }
                catch { }

                // Runs after the image handling whatever its outcome, but only for an Ok result.
                // The flag is cleared first so the tips appear at most once per new project, and
                // the message is posted to the view's queue so it shows after the current work.
                if (App.bNewProject)
                {
                    App.bNewProject = false;
                    try
                    {
                        // Tips are shown only when the setting allows them and a view with a
                        // context still exists.
                        if (App.Settings.TipDropbox && View != null && View.Context != null)
                        {
                            View.Post(() =>
                            {
                                string smsg = "PRO Landscape Home";
                                string sdetail = "Tips to help you get started";
                                sdetail += System.Environment.NewLine;
                                sdetail += System.Environment.NewLine;
                                sdetail += "- To add plants and other objects press the Tree icon to use the appropriate library.  Select the object you want and add the image to the project.  You can press and drag the object to move it or re-size it using one of the green handles.";
                                sdetail += System.Environment.NewLine;
                                sdetail += System.Environment.NewLine;
                                sdetail += "- To create an area of grass, mulch or a paver, place the object and then size it so it covers the area you want to define.  Then press the Pattern tool on the toolbar to shape the area.";
                                sdetail += System.Environment.NewLine;
                                sdetail += System.Environment.NewLine;
                                sdetail += "- Use the Help icon (?) to read the help file for more tips and tricks.";
                                sdetail += System.Environment.NewLine;
                                sdetail += System.Environment.NewLine;
                                sdetail += "Finally, have fun and be sure to save your project so you can work on it more later.";
                                App.ShowTipMessage(smsg, sdetail, View.Context);
                            }
                           );
                        }


                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Opens a system chooser for any image type through ACTION_GET_CONTENT. The chosen item
        /// returns to OnActivityResult under SELECT_PICTURE as a URI in DataString, without
        /// touching App._Camerafile.
        /// </summary>
        public void SelectPicture()
        {
            Intent choosePictureIntent = new Intent();
            choosePictureIntent.SetType("image/*");
            choosePictureIntent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(choosePictureIntent, "Select Picture"), SELECT_PICTURE);
        }

        /// <summary>
        /// Starts a camera capture that writes to a file chosen here. The file is kept in
        /// App._Camerafile so OnActivityResult can load it when the result carries no URI. Any
        /// failure shows a retry toast instead of throwing.
        /// </summary>
        public void TakePicture()
        {
            try
            {
                // External storage must be mounted on every API level, including 30 and up, where
                // the photo goes to app-specific external storage.
                bool isSDPresent = Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted);
                if (isSDPresent == false)
                {
                    Toast.MakeText(View.Context, "The device external storage isn't available, please mount the SD card or select a picture from the gallery.", ToastLength.Short).Show();
                    return;
                }
                Android.Content.Intent intent = new Android.Content.Intent(MediaStore.ActionImageCapture);
       
                if(intent != null)
                {
                    // On API 30 and up, the capture app is granted read and write access to the
                    // content URI passed as the output.
                    if ((int)Build.VERSION.SdkInt >= 30)
                    {
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission).AddFlags(ActivityFlags.GrantWriteUriPermission);
                    }

                    var list = View.Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
                    // A matching activity in the query is required only below API 30. From 30 the
                    // intent is launched even with an empty list, since package-visibility rules
                    // can hide camera apps from this query.
                    if ((int)Build.VERSION.SdkInt >= 30 || list != null && list.Count > 0)
                    {
                        Java.IO.File mediaStorageDir = new Java.IO.File(
                            Android.OS.Environment.GetExternalStoragePublicDirectory(
                                Android.OS.Environment.DirectoryDcim), "Camera");

                        // On API 30 and up, the Capture folder under the app's external Pictures
                        // directory is created when missing, because the photo is written there.
                        if ((int)Build.VERSION.SdkInt >= 30)
                        {
                            mediaStorageDir = View.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                            var di = new DirectoryInfo(App._lastcontext.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures)?.ToString() + "/Capture/");
                            if (!di.Exists)
                            {
                                Directory.CreateDirectory(App._lastcontext.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures)?.ToString() + "/Capture/");
                            }
                        }
                        if ((int)Build.VERSION.SdkInt >= 30)
                        {
                            // A new GUID in the name gives each capture its own file. The
                            // FileProvider authority is the package name plus .fileprovider; it
                            // must match a provider declared for the app, or GetUriForFile throws.
                            string imgpath = App._lastcontext.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures)?.ToString() + "/Capture/" + string.Format("photo{0}.jpg", Guid.NewGuid());
                            App._Camerafile = new Java.IO.File(imgpath);
                            intent.PutExtra(MediaStore.ExtraOutput, AndroidX.Core.Content.FileProvider.GetUriForFile(App._lastcontext, App._lastcontext.PackageName + ".fileprovider", App._Camerafile));
                        }
                        else
                        {
                            // Below API 30 the photo goes to DCIM/Camera and is passed to the
                            // camera as a plain file URI.
                            App._Camerafile = new Java.IO.File(mediaStorageDir, string.Format("Photo{0}.jpg", Guid.NewGuid()));
                            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(App._Camerafile));
                        }
                        // Set just before launch; OnActivityResult clears it on return.
                        App.bUseCamera = true;

                        this.StartActivityForResult(intent, TAKE_PICTURE);
                    }
                    else
                    {
                        Toast.MakeText(View.Context, "This device does not have a camera or couldn't start the camera, please select a picture from the gallery or try the camera again.", ToastLength.Short).Show();
                    }
                }
                else
                {
                    Toast.MakeText(View.Context, "Couldn't start the camera, please try again.", ToastLength.Short).Show();
                }
            }
            catch
            {
                Toast.MakeText(View.Context, "Couldn't start the camera, please try again.", ToastLength.Short).Show();
            }

        }

        /// <summary>
        /// Shows a list dialog for the background source: take a photo, choose from the gallery, or
        /// cancel. When bNewProject is false, the current object selection is cleared first so no
        /// handles stay visible. Any failure shows an alert instead of throwing.
        /// </summary>
        public void ShowCameraDialog(bool bNewProject = false)
        {
            try
            {
                if (View == null)
                    return;

                //deselect the selected object
                if (!bNewProject)
                {
                    MainActivity.HideObjectIcon();

                    selectedView = null;
                    if (handleView != null)
                    {
                        handleView.Visibility = ViewStates.Gone;
                        handleView.Enabled = false;
                    }
                    View.Invalidate();
                }
                // Building and showing the dialog is posted to the view's queue, so it runs on the
                // UI thread after the current work.
                View.Post(() =>
                {
                    //show dialog
                    try {
                        Dialog cameradialog = new Dialog(View.Context, Android.Resource.Style.Theme);
                        ListView CameraMenu = new ListView(View.Context);

                        if (cameradialog == null)
                            return;
                        if (CameraMenu == null)
                            return;

                        string[] lItems = new string[] { "Take a Photo", "Choose Photo from Gallery", "Cancel" };
                        ArrayAdapter<string> dItems = new ArrayAdapter<string>(View.Context,
   Android.Resource.Layout.SimpleListItem1, Android.Resource.Id.Text1, lItems);
                        CameraMenu.Adapter = dItems;

                        //START THE IMAGE CAPTURE PROCESS
                        CameraMenu.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>((object sender, AdapterView.ItemClickEventArgs e) =>
                        {
                            try
                            {
                                // Positions follow lItems: 0 is camera, 1 is gallery, 2 is cancel.
                                // Each branch first dismisses the dialog if it is still showing.
                                switch (e.Position)
                                {
                                    case 0:
                                        if (cameradialog != null)
                                        {
                                            if (cameradialog.IsShowing)
                                                cameradialog.Dismiss();
                                        }
                                        TakePicture();
                                        break;
                                    case 1:
                                        if (cameradialog != null)
                                        {
                                            if (cameradialog.IsShowing)
                                                cameradialog.Dismiss();
                                        }
                                        SelectPicture();
                                        break;
                                    case 2:
                                        if (cameradialog != null)
                                        {
                                            if (cameradialog.IsShowing)
                                                cameradialog.Dismiss();
                                        }

                                        //show tips for new Design Project
                                        if (App.bNewProject)
                                        {
                                            // Cancel is the only choice that shows the new-project
                                            // tips here. Picking a photo leaves App.bNewProject
                                            // set, so OnActivityResult shows them after an Ok
                                            // result. Closing the dialog with back or an outside
                                            // touch reaches none of these branches.
                                            App.bNewProject = false;
                                            try
                                            {
                                                if (App.Settings.TipDropbox && View != null && View.Context != null)
                                                {
                                                    View.Post(() =>
                                                    {
                                                        string smsg = "PRO Landscape Home";
                                                        string sdetail = "Tips to help you get started";
                                                        sdetail += System.Environment.NewLine;
                                                        sdetail += System.Environment.NewLine;
                                                        sdetail += "- To add plants and other objects press the Tree icon to use the appropriate library.  Select the object you want and add the image to the project.  You can press and drag the object to move it or re-size it using one of the green handles.";
                                                        sdetail += System.Environment.NewLine;
                                                        sdetail += System.Environment.NewLine;
                                                        sdetail += "- To create an area of grass, mulch or a paver, place the object and then size it so it covers the area you want to define.  Then press the Pattern tool on the toolbar to shape the area.";
                                                        sdetail += System.Environment.NewLine;
                                                        sdetail += System.Environment.NewLine;
                                                        sdetail += "- Use the Help icon (?) to read the help file for more tips and tricks.";
                                                        sdetail += System.Environment.NewLine;
                                                        sdetail += System.Environment.NewLine;
                                                        sdetail += "Finally, have fun and be sure to save your project so you can work on it more later.";
                                                        App.ShowTipMessage(smsg, sdetail, View.Context);
                                                    }
                                                   );
                                                }
                                            }
                                            catch { }
                                        }
                                        break;
                                }
                            }
                            catch
                            {
                                App.ShowAlertDialog("Unable to Start Camera/Gallery", "Please restart and try again.", false);
                            }
                        });


                        cameradialog.SetTitle("Choose Background Picture");  // set title...

                        // Window features must be requested before SetContentView, so this call
                        // comes first; the left icon itself is set afterwards.
                        cameradialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                        cameradialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                        // Full screen height, and a third of the width or half on dense screens. A
                        // height above 720 pixels needs density above 2; 720 or less needs density
                        // of at least 2. A 2340-high screen at density 2.75 that is 1080 wide gets
                        // 540; a 1080-high screen at density 2 that is 1920 wide keeps 640.
                        int nHeight = Resources.DisplayMetrics.HeightPixels;
                        int nWidth = Resources.DisplayMetrics.WidthPixels / 3;
                        if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) || (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
                        {
                            nWidth = Resources.DisplayMetrics.WidthPixels / 2;
                        }
                        cameradialog.Window.SetLayout(nWidth, nHeight);

                        CameraMenu.SetBackgroundColor(Color.Argb(235, 200, 200, 200));
                        cameradialog.SetContentView(CameraMenu);
                        cameradialog.SetFeatureDrawableResource((int)WindowFeatures.LeftIcon, Resource.Drawable.Icon);
                        cameradialog.Window.SetGravity(GravityFlags.Center);
                        // Touching outside or pressing back closes the dialog without running any
                        // item action.
                        cameradialog.SetCanceledOnTouchOutside(true);
                        cameradialog.SetCancelable(true);

                        cameradialog.Show();
                    }
                    catch
                    {
                        App.ShowAlertDialog("Unable to Start Camera/Gallery", "Please restart and try again.", false);
                    }
                }
                );
            }
            catch
            {
                App.ShowAlertDialog("Unable to Start Camera/Gallery", "Please restart and try again.", false);
            }
        }

        /// <summary>
        /// Offers to share the design as a JPEG, save it as a PNG, or cancel. Both file paths
        /// render the project through BuildProjectImage(false) and write to DCIM/Designs, or
        /// Documents/Designs on API 30 and up, creating the folder when missing. The dialog closes
        /// after every choice and when saving throws.
        /// </summary>
        public void ShowSendDesignDialog()
        {
            View.Post(() =>
            {
                Dialog senddialog = new Dialog(View.Context, Android.Resource.Style.Theme);
                ListView sendMenu = new ListView(View.Context);

                string[] lItems = new string[] { "Email Design", "Save Design to Gallery", "Cancel" };
                ArrayAdapter<string> dItems = new ArrayAdapter<string>(View.Context,
Android.Resource.Layout.SimpleListItem1, Android.Resource.Id.Text1, lItems);
                sendMenu.Adapter = dItems;


                sendMenu.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>((object sender, AdapterView.ItemClickEventArgs e) =>
                {
                    // Positions follow lItems: 0 is share, 1 is save, 2 is cancel.
                    switch (e.Position)
                    {
                        case 0:
                            try
                            {
                                //get image
                                Bitmap bm = BuildProjectImage(false);
                                if (bm != null)
                                {
                                    Java.IO.File designsFolder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(
                                                Android.OS.Environment.DirectoryDcim), "Designs");
                                    if ((int)Build.VERSION.SdkInt >= 30)
                                    {
                                        designsFolder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(
                                                    Android.OS.Environment.DirectoryDocuments), "Designs");
                                    }
                                    // Mkdirs can fail, so the second Exists check decides whether
                                    // to write; when the folder is still missing, the bitmap is
                                    // only released.
                                    if (!designsFolder.Exists())
                                        designsFolder.Mkdirs();
                                    if (designsFolder.Exists())
                                    {
                                        // The shared copy is always named after the title with
                                        // .jpg and written at JPEG quality 60. FileMode.Create
                                        // overwrites an earlier file of that name rather than
                                        // numbering it as the PNG branch does.
                                        Java.IO.File bmpfile = new Java.IO.File(designsFolder, Model.Title + ".jpg");
                                        System.IO.FileStream stream = new System.IO.FileStream(bmpfile.AbsolutePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                                        //store
                                        bm.Compress(Bitmap.CompressFormat.Jpeg, 60, stream);
                                        stream.Close();
                                        stream.Dispose();
                                        stream = null;

                                        // The rendered bitmap is recycled once written; the share
                                        // request uses only the file path.
                                        bm.Recycle();
                                        bm.Dispose();
                                        bm = null;

                                        // The share request is started on the main thread and
                                        // awaited inside its own lambda, so the click handler
                                        // returns without waiting for it.
                                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                                        {
                                            var shareRequest = new Xamarin.Essentials.ShareFileRequest();
                                            shareRequest.Title = "Share";
                                            shareRequest.File = new Xamarin.Essentials.ShareFile(bmpfile.AbsolutePath);

                                            await Xamarin.Essentials.Share.RequestAsync(shareRequest);
                                        }
                                        );
                                    }
                                    else
                                    {
                                        bm.Recycle();
                                        bm.Dispose();
                                        bm = null;
                                    }
                                }
                            }
                            catch
                            {
                                senddialog.Dismiss();
                            }
                            break;
                        case 1: //gallery and pic.
                            try
                            {
                                Bitmap bm = BuildProjectImage(false);
                                if (bm != null)
                                {
                                    Java.IO.File designsFolder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(
                                                Android.OS.Environment.DirectoryDcim), "Designs");
                                    if ((int)Build.VERSION.SdkInt >= 30)
                                    {
                                        designsFolder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(
                                             Android.OS.Environment.DirectoryDocuments), "Designs");
                                    }
                                    if (!designsFolder.Exists())
                                        designsFolder.Mkdirs();
                                    if (designsFolder.Exists())
                                    {
                                        //save png
                                        Java.IO.File bmpfile = new Java.IO.File(designsFolder, Model.Title + ".png");
                                        // Name collision rule: count the existing files that match
                                        // Title*.png and append that count. For example, with
                                        // "Yard.png" and "Yard1.png" present the count is 2,
                                        // giving "Yard2.png". Files whose names only start with
                                        // the title also match and raise the count; a name that
                                        // is still taken counts on until one is free.
                                        if (System.IO.File.Exists(bmpfile.AbsolutePath))
                                        {

                                            int i = 0;
                                            foreach (string newpath in System.IO.Directory.GetFiles(designsFolder.AbsolutePath, Model.Title + "*.png"))
                                            {
                                                i++;
                                            }
                                            bmpfile = new Java.IO.File(designsFolder, Model.Title + string.Format("{0}", i) + ".png");
                                            while (bmpfile.Exists())
                                                bmpfile = new Java.IO.File(designsFolder, Model.Title + string.Format("{0}", ++i) + ".png");

                                        }
                                        // For PNG, which is lossless, the quality argument of 100
                                        // has no effect on the output.
                                        System.IO.FileStream stream = new System.IO.FileStream(bmpfile.AbsolutePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);

                                        //store
                                        bm.Compress(Bitmap.CompressFormat.Png, 100, stream);
                                        stream.Close();
                                        stream.Dispose();
                                        stream = null;

                                        bm.Recycle();
                                        bm.Dispose();
                                        bm = null;



                                        //copy to image gallery
                                        Android.Net.Uri contentUri = Android.Net.Uri.FromFile(new Java.IO.File(bmpfile.AbsolutePath));
                                        // The media-scan broadcast asks the system to index the
                                        // new file; the toast then reports only whether the file
                                        // exists on disk.
                                        View.Context.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, contentUri));
                                        if (System.IO.File.Exists(bmpfile.AbsolutePath))
                                            Toast.MakeText(App._lastcontext, "Design Saved To Gallery", ToastLength.Long).Show();
                                        else
                                            Toast.MakeText(App._lastcontext, "Unable To Save Design To Gallery", ToastLength.Long).Show();
                                    }
                                    else
                                    {
                                        bm.Recycle();
                                        bm.Dispose();
                                        bm = null;
                                    }
                                }
                            }
                            catch
                            {
                                senddialog.Dismiss();
                            }
                            break;
                        case 2:
                            senddialog.Dismiss();
                            break;
                    }
                    // Runs after every branch, so the dialog closes once any item has been
                    // handled.
                    senddialog.Dismiss();
                }
                );
                senddialog.SetTitle("Email or Save Design");  // set title...

                senddialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                senddialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                // Same sizing rule as the camera dialog: full height, and a third of the width or
                // half on dense screens.
                int nHeight = Resources.DisplayMetrics.HeightPixels;
                int nWidth = Resources.DisplayMetrics.WidthPixels / 3;
                if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) || (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
                {
                    nWidth = Resources.DisplayMetrics.WidthPixels / 2;
                }
                senddialog.Window.SetLayout(nWidth, nHeight);

                sendMenu.SetBackgroundColor(Color.Argb(235, 200, 200, 200));
                senddialog.SetContentView(sendMenu);
                senddialog.SetFeatureDrawableResource((int)WindowFeatures.LeftIcon, Resource.Drawable.iconmail);
                senddialog.Window.SetGravity(GravityFlags.Center);
                senddialog.SetCanceledOnTouchOutside(true);
                senddialog.SetCancelable(true);

                senddialog.Show();
            }
            );
        }

        /// <summary>
        /// Writes a JPEG thumbnail of the project, at quality 60, into App.thumbnailDir, scaled by
        /// GraphicsUtility.ScaleBitmapWithAspect with nMaxSize. Nothing happens when the directory
        /// is not set, and any error is ignored.
        /// </summary>
        public void SaveProjectThumbnail(int nMaxSize)
        {
            try
            {
                if (!string.IsNullOrEmpty(App.thumbnailDir))
                {
                    Bitmap bm = BuildProjectImage(false);

                    if (bm != null)
                    {
                        // A size below 1 falls back to the rendered bitmap's own width, so 0 with
                        // a 2000-wide render becomes 2000.
                        if (nMaxSize < 1)
                            nMaxSize = bm.Width;
                        Bitmap thmbm = GraphicsUtility.ScaleBitmapWithAspect(bm, nMaxSize, false);
                        // The full render is released right after scaling, so only the thumbnail
                        // stays in memory.
                        bm.Recycle();
                        bm.Dispose();
                        bm = null;

                        if (thmbm != null)
                        {

                            // The file name is the lowercased title, so My Yard becomes my
                            // yard.jpg. FileMode.Create overwrites an existing thumbnail of that
                            // name, and titles that differ only in case share one thumbnail.
                            String sfile = Model.Title + ".jpg";
                            sfile = sfile.ToLower();
                            string filename = System.IO.Path.Combine(App.thumbnailDir, sfile);
                            var stream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                            thmbm.Compress(Bitmap.CompressFormat.Jpeg, 60, stream);
                            stream.Close();
                            stream.Dispose();
                            stream = null;
                            thmbm.Recycle();
                            thmbm.Dispose();
                            thmbm = null;

                            // The media-scan broadcast is sent only when the file exists after
                            // writing.
                            if (System.IO.File.Exists(filename))
                            {
                                Android.Net.Uri contentUri = Android.Net.Uri.FromFile(new Java.IO.File(filename));
                                View.Context.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, contentUri));
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

    }
}
