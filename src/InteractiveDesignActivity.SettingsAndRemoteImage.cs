/*
 * Builds three settings dialogs (general options, climate zones, tip messages) and adds an image
 * from a remote object to the design canvas. Each dialog reads the shared App.Settings first,
 * binds checkbox elements to individual setting fields, and writes the settings back every time a
 * checkbox changes. Each dialog's list view is built up front, and the Dialog itself is created
 * later in a View.Post callback. AddHttpObject downloads image bytes over HTTP (with a WebClient
 * fallback), decodes them, saves a PNG under the model's base directory, and adds both a
 * DesignItem to the model and a LayerImageView to the canvas. GetFullImage instead fetches a full
 * image over FTP on a background task.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Rebex.Net;
using System.Threading;

using MonoCross.Droid;
using TelnoBex.Controllers;
using ProPresenter;
using Xamarin.Essentials;
using Android.Net;
using Android.Dialog;
using Plugin.InAppBilling;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        #region Menu
        /// <summary>
        /// Builds and shows the general settings panel; its buttons also open the tip and zone
        /// dialogs.
        /// </summary>
        public void ShowSettingsDialog()
        {
            // Starts null and is only assigned inside the posted callback below; the button
            // lambdas capture the variable, not its value, so they see the real dialog by the time
            // a user can tap them.
            Dialog lv_dialog = null;
            // Reloads persisted settings so each checkbox starts from the stored value rather than
            // a stale in-memory one.
            ProPresenter.App.Settings.Read();

            #region Main menu

            // TOP MENU
            CheckboxElement elementLock = new CheckboxElement("Lock Background Movement", ProPresenter.App.Settings.LockBackground);
            // Persists the lock choice, mirrors it into the activity's bLockBackground field,
            // applies it to the canvas, and swaps the action bar icon so the menu shows the
            // current lock state.
            elementLock.Changed += (sender, e) =>
            {
                // Setting and Write happen first so the stored value already matches when
                // SetBackgroundLock and the icon update run.
                ProPresenter.App.Settings.LockBackground = elementLock.Value;
                ProPresenter.App.Settings.Write();
                bLockBackground = elementLock.Value;
                SetBackgroundLock(bLockBackground);

                if (ProPresenter.App.Settings.LockBackground == true)
                    MainActivity._legacybar.SetActionAtMenuIdIcon(Resource.Id.action_1, Resource.Drawable.pull3);
                else
                    MainActivity._legacybar.SetActionAtMenuIdIcon(Resource.Id.action_1, Resource.Drawable.pull35);
            };

            // Like the other plain options, this only persists the flag; no other state changes
            // here.
            CheckboxElement elementObjectsToFront = new CheckboxElement("Place Objects in Front of Patterns", ProPresenter.App.Settings.ObjectsToFront);
            elementObjectsToFront.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.ObjectsToFront = elementObjectsToFront.Value;
                ProPresenter.App.Settings.Write();
            };

            CheckboxElement elementSmartOrdering = new CheckboxElement("Use Smart Ordering of Objects", ProPresenter.App.Settings.SmartOrdering);
            elementSmartOrdering.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.SmartOrdering = elementSmartOrdering.Value;
                ProPresenter.App.Settings.Write();
            };

            // BOTTOM MENU
            ButtonElement btnTips = new ButtonElement("Tip Message Settings", (o, e) =>
            {
                // Dismisses this panel before opening the tip dialog, so only one settings panel
                // is on screen at a time.
                lv_dialog.Dismiss();
                ShowTipSettingsDialog();
            });

            // Uses the same dismiss-then-open pattern as the tips button, but opens the zone
            // selection dialog instead.
            ButtonElement btnZones = new ButtonElement("Set Climate Zones", (o, e) =>
            {
                lv_dialog.Dismiss();
                ShowZoneSettingsDialog();
            });

            ButtonElement btnClose = new ButtonElement("Exit Settings", (o, e) =>
            {
                lv_dialog.Dismiss();
            });

            // Order in the section sets the row order: the three checkboxes first, then the three
            // buttons.
            var section = new Section
            {
                elementLock,
                elementObjectsToFront,
                elementSmartOrdering,
                btnTips,
                btnZones,
                btnClose
            };
            var root = new RootElement("Settings") { section };
            // The adapter turns the element tree into list rows; the dialog shows this ListView as
            // its content.
            var da = new DialogAdapter(View.Context, root);

            var lv = new ListView(View.Context);

            lv.Adapter = da;

            #endregion

            // SHOW THE MENU
            View.Post(() =>
            {
                #region Show Dialog
                // Runs on the view's message queue, so the dialog is created and shown after the
                // current call returns; lv_dialog stays null until this runs.
                lv_dialog = new Dialog(View.Context, Android.Resource.Style.Theme);
                lv_dialog.SetTitle("Settings");
                // Requested before SetContentView, as Android requires for window features;
                // SetFeatureDrawableResource below then fills in the left icon.
                lv_dialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                lv_dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

                // The panel spans the full display height; its width is a third of the screen, or
                // half on denser screens.
                int mDialogHeight = Resources.DisplayMetrics.HeightPixels;
                int mDialogWidth = Resources.DisplayMetrics.WidthPixels/3;

                // Half width is used when the height is over 720 px and density is above 2, or
                // when the height is 720 px or less and density is at least 2. Example: 1080x1920
                // at density 3 gives 540 px wide, but at exactly density 2 it gives 360 px.
                if (Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2 ||
                        Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2)
                {
                    mDialogWidth = Resources.DisplayMetrics.WidthPixels / 2;
                }


                lv_dialog.Window.SetLayout(mDialogWidth, mDialogHeight);
                // Alpha 240 makes the list nearly opaque light grey over the transparent window
                // background set above.
                lv.SetBackgroundColor(Android.Graphics.Color.Argb(240, 200, 200, 200));
                lv_dialog.SetContentView(lv);
                lv_dialog.SetFeatureDrawableResource(WindowFeatures.LeftIcon, Resource.Drawable.ic_menu);
                // Anchors the panel to the top right so it reads as a side panel beside the
                // canvas.
                lv_dialog.Window.SetGravity(GravityFlags.Right | GravityFlags.Top);
                // Tapping outside or pressing back closes the panel without using the Exit button.
                lv_dialog.SetCanceledOnTouchOutside(true);
                lv_dialog.SetCancelable(true);
                lv_dialog.Show();
                #endregion

            });
        }

        /// <summary>
        /// Shows ten climate zone checkboxes plus a Select All button, each persisted to its own
        /// Zone field in settings.
        /// </summary>
        public void ShowZoneSettingsDialog()
        {
            Dialog lv_dialog = null;
            // Reloads settings so each zone checkbox reflects the stored value.
            ProPresenter.App.Settings.Read();

            Section s01 = new Section("Select Climate Zones");
            // The ten elements are declared null before the Select All lambda so that it can
            // capture them; they are assigned further down, before any tap is possible.
            CheckboxElement Zone1 = null;
            CheckboxElement Zone2 = null;
            CheckboxElement Zone3 = null;
            CheckboxElement Zone4 = null;
            CheckboxElement Zone5 = null;
            CheckboxElement Zone6 = null;
            CheckboxElement Zone7 = null;
            CheckboxElement Zone8 = null;
            CheckboxElement Zone9 = null;
            CheckboxElement Zone10 = null;

            // Declared early for the same reason: Select All captures it to refresh rows, and it
            // is assigned after the section is built.
            ListView lv = null;

            #region Main menu

            // Sets all ten zone settings to true, copies each into its checkbox, writes once, then
            // redraws the list so the checkboxes visibly update.
            ButtonElement btnSelectAll = new ButtonElement("Select All Zones", (o, e) =>
            {

                ProPresenter.App.Settings.Zone1 = true;
                Zone1.Value = ProPresenter.App.Settings.Zone1;
                ProPresenter.App.Settings.Zone2 = true;
                Zone2.Value = ProPresenter.App.Settings.Zone2;
                ProPresenter.App.Settings.Zone3 = true;
                Zone3.Value = ProPresenter.App.Settings.Zone3;
                ProPresenter.App.Settings.Zone4 = true;
                Zone4.Value = ProPresenter.App.Settings.Zone4;
                ProPresenter.App.Settings.Zone5 = true;
                Zone5.Value = ProPresenter.App.Settings.Zone5;
                ProPresenter.App.Settings.Zone6 = true;
                Zone6.Value = ProPresenter.App.Settings.Zone6;
                ProPresenter.App.Settings.Zone7 = true;
                Zone7.Value = ProPresenter.App.Settings.Zone7;
                ProPresenter.App.Settings.Zone8 = true;
                Zone8.Value = ProPresenter.App.Settings.Zone8;
                ProPresenter.App.Settings.Zone9 = true;
                Zone9.Value = ProPresenter.App.Settings.Zone9;
                ProPresenter.App.Settings.Zone10 = true;
                Zone10.Value = ProPresenter.App.Settings.Zone10;
                ProPresenter.App.Settings.Write();
                // Without this the rows already on screen would keep drawing their old checkbox
                // states until scrolled.
                lv.InvalidateViews();
            });

            ButtonElement btnClose = new ButtonElement("Exit Zone Settings", (o, e) =>
            {
                lv_dialog.Dismiss();
            });

            // TOP MENU
            Zone1 = new CheckboxElement("Zone 1", ProPresenter.App.Settings.Zone1);
            // Each zone handler copies one checkbox into its matching setting and writes
            // immediately, so closing the dialog by any means keeps the change.
            Zone1.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone1 = Zone1.Value;
                ProPresenter.App.Settings.Write();
            };
            Zone2 = new CheckboxElement("Zone 2", ProPresenter.App.Settings.Zone2);
            Zone2.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone2 = Zone2.Value;
                ProPresenter.App.Settings.Write();
            };
            Zone3 = new CheckboxElement("Zone 3", ProPresenter.App.Settings.Zone3);
            Zone3.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone3 = Zone3.Value;
                ProPresenter.App.Settings.Write();
            };
            Zone4 = new CheckboxElement("Zone 4", ProPresenter.App.Settings.Zone4);
            Zone4.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone4 = Zone4.Value;
                ProPresenter.App.Settings.Write();
            };
          
            Zone5 = new CheckboxElement("Zone 5", ProPresenter.App.Settings.Zone5);
            Zone5.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone5 = Zone5.Value;
                ProPresenter.App.Settings.Write();
            };
            Zone6 = new CheckboxElement("Zone 6", ProPresenter.App.Settings.Zone6);
            Zone6.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone6 = Zone6.Value;
                ProPresenter.App.Settings.Write();
            };
            Zone7 = new CheckboxElement("Zone 7", ProPresenter.App.Settings.Zone7);
            Zone7.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone7 = Zone7.Value;
                ProPresenter.App.Settings.Write();
            };
            Zone8 = new CheckboxElement("Zone 8", ProPresenter.App.Settings.Zone8);
            Zone8.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone8 = Zone8.Value;
                ProPresenter.App.Settings.Write();
            };
            Zone9 = new CheckboxElement("Zone 9", ProPresenter.App.Settings.Zone9);
            Zone9.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone9 = Zone9.Value;
                ProPresenter.App.Settings.Write();
            };
            Zone10 = new CheckboxElement("Zone 10", ProPresenter.App.Settings.Zone10);
            Zone10.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.Zone10 = Zone10.Value;
                ProPresenter.App.Settings.Write();
            };
            // BOTTOM MENU
            s01.Add(btnSelectAll);
            // Rows appear in this order: Select All, zones 1 through 10, then the close button.
            s01.Add(Zone1);
            s01.Add(Zone2);
            s01.Add(Zone3);
            s01.Add(Zone4);
            s01.Add(Zone5);
            s01.Add(Zone6);
            s01.Add(Zone7);
            s01.Add(Zone8);
            s01.Add(Zone9);
            s01.Add(Zone10);
            s01.Add(btnClose);

            // The root's caption is separate from the dialog title set when the dialog is shown.
            var root = new RootElement("Zone Settings") { s01 };
            var da = new DialogAdapter(View.Context, root);

            lv = new ListView(View.Context);

            lv.Adapter = da;

            #endregion

            // Same display path as the general settings dialog, without the left icon feature.
            View.Post(() =>
            {
                #region Show Dialog
                lv_dialog = new Dialog(View.Context, Android.Resource.Style.Theme);
                lv_dialog.SetTitle("Select Climate Zones");
                lv_dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

                int mDialogHeight = Resources.DisplayMetrics.HeightPixels;
                int mDialogWidth = Resources.DisplayMetrics.WidthPixels/3;

                // Same width rule as the general dialog: half width on denser screens, otherwise a
                // third.
                if (Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2 ||
                        Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2)
                {
                    mDialogWidth = Resources.DisplayMetrics.WidthPixels / 2;
                }


                lv_dialog.Window.SetLayout(mDialogWidth, mDialogHeight);
                lv.SetBackgroundColor(Android.Graphics.Color.Argb(240, 200, 200, 200));
                lv_dialog.SetContentView(lv);
                lv_dialog.Window.SetGravity(GravityFlags.Right | GravityFlags.Top);
                lv_dialog.SetCanceledOnTouchOutside(true);
                lv_dialog.SetCancelable(true);
                lv_dialog.Show();
                #endregion
            });
        }

        /// <summary>
        /// Lists six tip-message toggles, each persisted as soon as it changes.
        /// </summary>
        public void ShowTipSettingsDialog()
        {
            Dialog lv_dialog = null;
            // Reloads settings so the toggles reflect any tip flags stored elsewhere.
            ProPresenter.App.Settings.Read();

            #region Main menu

            // The section has no header; the dialog title supplies the caption.
            Section s01 = new Section();

            // TOP MENU
            CheckboxElement elementTipWelcome = new CheckboxElement("Show 'Welcome' Tip", ProPresenter.App.Settings.TipWelcome);
            // Each tip checkbox copies its value into one setting field and writes at once;
            // TipDropbox is shown with the 'New Project' label.
            elementTipWelcome.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.TipWelcome = elementTipWelcome.Value;
                ProPresenter.App.Settings.Write();
            };

            CheckboxElement elementTipDropbox = new CheckboxElement("Show 'New Project' Tip", ProPresenter.App.Settings.TipDropbox);
            elementTipDropbox.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.TipDropbox = elementTipDropbox.Value;
                ProPresenter.App.Settings.Write();
            };

            CheckboxElement elementTipUseAsPattern = new CheckboxElement("Show 'Use As Pattern' Tip", ProPresenter.App.Settings.TipUseAsPattern);
            elementTipUseAsPattern.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.TipUseAsPattern = elementTipUseAsPattern.Value;
                ProPresenter.App.Settings.Write();
            };

            CheckboxElement elementTipPatternCreated = new CheckboxElement("Show 'Pattern Created' Tip", ProPresenter.App.Settings.TipPatternCreated);
            elementTipPatternCreated.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.TipPatternCreated = elementTipPatternCreated.Value;
                ProPresenter.App.Settings.Write();
            };

            CheckboxElement elementTipLockToBackground = new CheckboxElement("Show 'Lock To Background' Tip", ProPresenter.App.Settings.TipLockToBackground);
            elementTipLockToBackground.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.TipLockToBackground = elementTipLockToBackground.Value;
                ProPresenter.App.Settings.Write();
            };

            CheckboxElement elementTipRotation = new CheckboxElement("Show 'Rotate Object' Tip", ProPresenter.App.Settings.TipRotation);
            elementTipRotation.Changed += (sender, e) =>
            {
                ProPresenter.App.Settings.TipRotation = elementTipRotation.Value;
                ProPresenter.App.Settings.Write();
            };

            // BOTTOM MENU
            ButtonElement btnClose = new ButtonElement("Exit Tip Settings", (o, e) =>
            {
                lv_dialog.Dismiss();
            });
            // Rows appear in the order they are added, with the close button last.
            s01.Add(elementTipWelcome);
            s01.Add(elementTipDropbox);
            s01.Add(elementTipUseAsPattern);
            s01.Add(elementTipPatternCreated);
            s01.Add(elementTipLockToBackground);
            s01.Add(elementTipRotation);
            s01.Add(btnClose);

            var root = new RootElement("Tip Settings") { s01 };
            var da = new DialogAdapter(View.Context, root);

            var lv = new ListView(View.Context);

            lv.Adapter = da;

            #endregion

            // Built and shown the same way as the general settings panel, including the left menu
            // icon.
            View.Post(() =>
            {
                #region Show Dialog
                lv_dialog = new Dialog(View.Context, Android.Resource.Style.Theme);
                lv_dialog.SetTitle("Tip Message Settings");
                lv_dialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                lv_dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

                int mDialogHeight = Resources.DisplayMetrics.HeightPixels;
                int mDialogWidth = Resources.DisplayMetrics.WidthPixels / 3;

                // Same width rule as the other two dialogs.
                if (Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2 ||
                        Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2)
                {
                    mDialogWidth = Resources.DisplayMetrics.WidthPixels / 2;
                }


                lv_dialog.Window.SetLayout(mDialogWidth, mDialogHeight);
                lv.SetBackgroundColor(Android.Graphics.Color.Argb(240, 200, 200, 200));
                lv_dialog.SetContentView(lv);
                lv_dialog.SetFeatureDrawableResource(WindowFeatures.LeftIcon, Resource.Drawable.ic_menu);
                lv_dialog.Window.SetGravity(GravityFlags.Right | GravityFlags.Top);
                lv_dialog.SetCanceledOnTouchOutside(true);
                lv_dialog.SetCancelable(true);
                lv_dialog.Show();
                #endregion
            });

        }

        #endregion

        #region HTTP stuff
        /// <summary>
        /// Adds an object image to the canvas. If bmp is null, the image is downloaded from
        /// lo.RemoteImageUrl; otherwise the supplied bitmap is used and no network call is made.
        /// Every failure path dismisses the loading view and, except for the home case, shows an
        /// alert titled with the object name.
        /// </summary>
        public void AddHttpObject(LandscapeObject lo, Bitmap bmp = null)
        {
            try
            {
                // Starts null, so the download branch below runs exactly when no bitmap is passed
                // in.
                byte[] imageData = null;

                if (imageData == null && bmp == null)
                {
                    try
                    {
                        // The handler carries the HTTP credentials and is handed to the HttpClient
                        // below.
                        System.Net.Http.HttpClientHandler hch = new System.Net.Http.HttpClientHandler();

                        if (hch != null)
                            hch.Credentials = new System.Net.NetworkCredential("<username>", "<http-password>");

                        using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient(hch))
                        {
                            try
                            {

                                if (client != null)
                                {
                                    // A 30-second timeout bounds how long this call can block.
                                    client.Timeout = new TimeSpan(0, 0, 30);
                                    client.DefaultRequestHeaders.Add("Keep-Alive", "false");

                                    // Blocks the calling thread until the download finishes. Any
                                    // exception is swallowed and leaves imageData null, which
                                    // falls through to the WebClient attempt.
                                    imageData = client.GetByteArrayAsync(new System.Uri(lo.RemoteImageUrl)).GetAwaiter().GetResult();
                                }
                            }
                            catch (Exception ex)
                            {
                                string s = ex.Message;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string s = ex.Message;
                    }
                }

                // Second attempt uses WebClient, reached only when the HttpClient path produced no
                // bytes.
                if (imageData == null && bmp == null)
                {
                    try
                    {
#pragma warning disable SYSLIB0014 // Type or member is obsolete
                        using (System.Net.WebClient myWebClient = new System.Net.WebClient())
                        {
                            try
                            {
                                if (myWebClient != null)
                                {
                                    // A null proxy makes WebClient connect directly instead of
                                    // through the system proxy.
                                    myWebClient.Proxy = null;

                                    // Exceptions from this call are caught just below and leave
                                    // imageData null.
                                    imageData = myWebClient.DownloadData(lo.RemoteImageUrl);
                                }
                            }
                            catch (Exception ex)
                            {
                                string s = ex.Message;
                            }
                        }
#pragma warning restore SYSLIB0014 // Type or member is obsolete

                        // Both download attempts came back empty, so the method alerts and stops
                        // here.
                        if (imageData == null)
                        {
                            ProPresenter.App.DisposeLoadingView();
                            ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
                            return;
                        }
                    }
                    catch (System.Net.WebException ex)
                    {
                        // Only WebException is handled at this level; any other exception falls
                        // through to the outer catch-all, which shows the generic alert.
                        ProPresenter.App.DisposeLoadingView();

                        // A message containing 404 gets a longer alert explaining the 'X' marker
                        // in the list; every other WebException gets the generic alert.
                        if (ex.Message.Contains("404"))
                        {
                            ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image, please try again later.\nAn 'X' in the list means the image isn't available at this time.", false);
                          }
                        else
                            ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
                        return;
                    }
                }

                // Decodes only downloaded bytes; a bitmap passed in by the caller is used as is.
                if (imageData != null && bmp == null)
                    bmp = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

                // Decoding returns null when the bytes are not a supported image, so this also
                // catches non-image responses.
                if (bmp == null)
                {
                    ProPresenter.App.DisposeLoadingView();
                    ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
                    return;
                }

                if (bmp != null)
                {
                    //Get object info from database
                    ObjectsInfoItem oii = new ObjectsInfoItem();
                    // These locals are passed by value, so only data written into oii is used
                    // later, through oii.Category.
                    string common = string.Empty;
                    int category = -1;
                    int genus = -1;
                    ObjectFinder.Instance.GetObjectInfo(oii, lo.ObjectID, common, category, genus);

                    //Our App has been used, Data IS Dirty!!! :(
                    bIsDirty = true;
                    // Marks the design as changed and not yet saved.
                    bDidSave = false;

                    // The canvas view for the new object; it is sized to 75% of the bitmap and
                    // placed at the current horizontal scroll offset.
                    LayerImageView lv = new LayerImageView(View.Context, this);

                    // FitXy stretches the bitmap to fill the layout size set below, so 75% scaling
                    // applies to the drawn image too.
                    lv.SetAdjustViewBounds(true);
                    lv.SetScaleType(ImageView.ScaleType.FitXy);
                    lv.SetBackgroundColor(Android.Graphics.Color.Transparent);

                    // nObjectWidth holds the view width and nObjectHeight the
                    // height, both 75% of the bitmap. A 400x300 bitmap gives 300 (width) and 225
                    // (height). LayoutParams, Size, Width and Height all take them in that order.
                    int nObjectWidth = (int)(bmp.Width * 0.75);
                    int nObjectHeight = (int)(bmp.Height * 0.75);

                    lv.SetImageBitmap(bmp);
                    lv.LayoutParameters = new Android.Widget.RelativeLayout.LayoutParams(nObjectWidth, nObjectHeight);
                    // Placing the view at nViewXOffset, y 0, matches the Position stored on the
                    // DesignItem below, so the view and the model item start out aligned.
                    lv.SetX(nViewXOffset);
                    lv.SetY(0);
                    lv.DrawingCacheEnabled = true;

                    //here we graph all the data on the drawing screen.
                    ProPresenter.DesignItem NewDesignItem = new ProPresenter.DesignItem();

                    // Size, Width and Height all carry the same scaled dimensions; Position uses
                    // the same offset as the view.
                    NewDesignItem.Size = new System.Drawing.SizeF(nObjectWidth, nObjectHeight);
                    NewDesignItem.Position = new System.Drawing.PointF(nViewXOffset, 0);
                    NewDesignItem.IsHidden = 0f;
                    NewDesignItem.IsLocked = 0f;
                    NewDesignItem.IsPattern = 0f;
                    NewDesignItem.Width = nObjectWidth;
                    NewDesignItem.Height = nObjectHeight;
                    NewDesignItem.Common = lo.Name;
                    NewDesignItem.Name = lo.Name;
                    NewDesignItem.ObjectID = lo.ObjectID;
                    NewDesignItem.PictureIndex = lo.PictureID;
                    NewDesignItem.Botanical = lo.Botanical;
                    NewDesignItem.Type = oii.Category;

                    // The stored file name is the category folder plus the last URL segment.
                    // Example: category Trees and a URL ending in /oak.jpg give ImageFileName
                    // "Trees/oak.jpg", saved under BaseDirectory/Trees.
                    string fileN = System.IO.Path.GetFileName(lo.RemoteImageUrl);
                    NewDesignItem.ImageDirectory = Model.BaseDirectory;
                    NewDesignItem.ImageFileName = oii.Category + "/" + fileN;


                    string compName = System.IO.Path.Combine(Model.BaseDirectory, oii.Category);
                    string compFileName = System.IO.Path.Combine(Model.BaseDirectory, NewDesignItem.ImageFileName);

                    // Creates the category folder the first time an object of that category is
                    // saved.
                    if (!System.IO.Directory.Exists(compName))
                        System.IO.Directory.CreateDirectory(compName);

                    // FileMode.Create overwrites any earlier file with the same name. The bitmap
                    // is written as PNG whatever extension the URL had.
                    var f = new System.IO.FileStream(compFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    bmp.Compress(Bitmap.CompressFormat.Png, 100, f);
                    f.Close();
                    f.Dispose();
                    f = null;

                    // The model keeps the original item, and the view gets a clone, so edits to
                    // the view's item don't change the model entry directly.
                    Model.Items.Add(NewDesignItem);
                    // Size, Position, Width and Height are copied onto the clone explicitly, so
                    // these fields match the model item whatever Clone carries over.
                    lv.dItem = (ProPresenter.DesignItem)NewDesignItem.Clone();
                    lv.dItem.Size = NewDesignItem.Size;
                    lv.dItem.Position = NewDesignItem.Position;
                    lv.dItem.Width = NewDesignItem.Width;
                    lv.dItem.Height = NewDesignItem.Height;

                    // The canvas is the first child of the scroll view; the new view is only
                    // attached when that child is a LayerRelativeView.
                    View layerView = ((HVScrollView)View).GetChildAt(0);
                    if (layerView != null && layerView.GetType() == typeof(LayerRelativeView))
                    {
                        ((LayerRelativeView)layerView).AddView(lv);
                    }


                    // Asks the media scanner to index the saved PNG so other apps can find it.
                    if (System.IO.File.Exists(compFileName))
                    {
                        var mediaFile = Android.Net.Uri.FromFile(new Java.IO.File(compFileName));
                        View.Context.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, mediaFile));
                    }

                    // Runs a managed collection and asks the Java side to collect as well, after
                    // the large bitmap work.
                    System.GC.Collect(1);
                    Java.Lang.JavaSystem.Gc();

                    // Selects the new view and fits the handle box around it, padded by
                    // nGlobalHandleSize on each side. Example: handle size 20, offset 100 and a
                    // 300x225 item give Scale(80, -20, 340, 265).
                    if (handleView != null)
                    {
                        selectedView = lv;
                        selectedView.bSelected = true;

                        handleView.Scale((0 - nGlobalHandleSize) + nViewXOffset, 0 - nGlobalHandleSize, (int)(NewDesignItem.Width + (nGlobalHandleSize * 2)), (int)(NewDesignItem.Height + (nGlobalHandleSize * 2)));

                        Activity.RunOnUiThread(() =>
                       {
                       });
                    }

                    // When bIsHome is set, the method returns after adding the object and skips
                    // the favorites prompt.
                    if (ProPresenter.App.bIsHome == true)
                    {
                        ProPresenter.App.DisposeLoadingView();
                        return;
                    }

                    // The prompt offers to save the newly selected item to Favorites; No simply
                    // closes it.
                    Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(View.Context);
                    builder.SetNegativeButton("No", (exit, o) =>
                    {
                        //do nothing
                    });

                    // Reads from selectedView, which was set to the new view in the handle block
                    // above.
                    string plantCommon = selectedView.dItem.Common;
                    string sMsg = "Add '" + selectedView.dItem.Common + "' to Favorites?";

                    //Dismiss Loading
                    ProPresenter.App.DisposeLoadingView();

                    // Yes adds the selected item to Favorites, then reruns the object index query
                    // with an empty prefix.
                    builder.SetPositiveButton("Yes", (ss, evargs) =>
                    {
                        ProPresenter.Favorites.Instance.Add(selectedView.dItem);

                        ProPresenter.ObjectIndex.Instance.GetPlantsStartingWith("");
                    });

                    builder.SetTitle(plantCommon);
                    builder.SetMessage(sMsg);
                    builder.SetCancelable(true);
                    builder.Create().Show();
                }
            }
            catch
            {
                // Catches any exception thrown while adding the object and reports it with the
                // generic alert.
                ProPresenter.App.DisposeLoadingView();
                ProPresenter.App.ShowAlertDialog(lo.Name, "Unable to get image at this time.", false);
            }

            // Reached after the catch-all or when the main block ends without returning; the
            // loading view is dismissed again in case an earlier path did not do it.
            ProPresenter.App.DisposeLoadingView();
        }

        /// <summary>
        /// Fetches the full-size image over FTP and then passes it to the selection dialog, which
        /// receives null if the fetch failed.
        /// </summary>
        private async Task GetFullRemoteImage(LandscapeObject lo, HttpImageGridView gv, HttpImageExpandableListView dlg)
        {
            var bitmap = await GetFullImage(lo.RemoteImageUrl);
            ShowHttpImageSelectedDialog(lo, gv, dlg, bitmap);
        }

        /// <summary>
        /// Runs the FTP transfer on a thread-pool task so the caller's thread is not blocked. It
        /// returns null when the server sends nothing or an FtpException occurs, and a bitmap
        /// otherwise.
        /// </summary>
        private Task<Android.Graphics.Bitmap> GetFullImage(String uri)
        {
            return Task.Run(async () =>
            {
                Bitmap bmp = null;
                string ftpServerIP, ftpUserID, ftpPassword;

                ftpServerIP = "images.example";
                ftpUserID = "<username>";
                ftpPassword = "<ftp-password>";

                try
                {
                    // The using block disposes the FTP client on every exit, including the early
                    // null returns.
                    using (Ftp ftp = new Ftp())
                    {
                        try
                        {
                            // Login and the transfer only happen when the connection is up; if
                            // not, the task returns a null bitmap.
                            ftp.Connect(ftpServerIP);

                            if (ftp.IsConnected)
                            {
                                ftp.Login(ftpUserID, ftpPassword);

                                System.IO.MemoryStream ms = new System.IO.MemoryStream();

                                // Removes the HTTPS host prefix so the rest of the URL is used as
                                // the FTP path. Example: the prefix followed by /plants/oak.jpg
                                // becomes /plants/oak.jpg.
                                uri = uri.Replace(@"https://images.example", "");

                                // Downloads the whole remote file into memory before decoding.
                                var ret = await ftp.GetFileAsync(uri, ms);

                                // An empty download returns null instead of trying to decode zero
                                // bytes.
                                if (ms.Length < 1)
                                    return null;

                                byte[] data = ms.ToArray();

                                if (data != null)
                                {
                                    // Decoding yields null when the bytes are not a valid image,
                                    // and that null is returned to the caller.
                                    if (data.Length > 1)
                                        bmp = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                                }

                                // Reached only after a non-empty download; the early return above
                                // skips it and leaves cleanup to disposal.
                                ftp.Disconnect();
                            }
                        }
                        catch (FtpException ex)
                        {
                            // FTP failures during connect, login or transfer are turned into a
                            // null result; other exception types fault the returned task instead.
                            var s = ex.Message;
                            return null;
                        }
                    }
                }
                catch (FtpException ex)
                {
                    var s = ex.Message;
                    return null;
                }

                // Null unless the connection succeeded and the bytes decoded into a bitmap.
                return bmp;
            });
        }
        #endregion
	}
}
