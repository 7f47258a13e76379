/*
 * Saves, packages and shares the design edited in this activity. The save dialogs either hand off
 * to SaveDesign or carry out the pending back, home or show navigation without saving. SaveDesign
 * calls Save, which rebuilds Model.Items from the layer views and writes the background PNG and
 * layout.xml into the design's library folder. Save then zips that folder into a
 * password-protected .plcd file in the documents folder. SaveDesign afterwards writes a thumbnail
 * and performs whichever navigation the class flags bBackKeyPressed, bHomePressed and bShowPressed
 * request. CreateShareIntent separately renders the design to a JPEG and opens the platform share
 * sheet.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MonoCross.Droid;
using ProPresenter;
using Android.Dialog;
using ProPresenter.Utility;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Xml.Serialization;
using Path = System.IO.Path;

namespace TelnoBex.Droid
{
    public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
    {
        #region Methods

        /// <summary>
        /// Renders the design and shares it as a JPEG named after Model.Title. Every exception is
        /// swallowed, so the caller gets no signal when the share fails.
        /// </summary>
        public void CreateShareIntent()
        {
            try
            {
                // A null bitmap skips everything below, so nothing is written or shared.
                Bitmap bitmap = BuildProjectImage(false);

                if (bitmap != null)
                {
                    Java.IO.File folder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim), "Designs");

                    // SDK 30 and above writes into Documents/Designs instead of DCIM/Designs. Both
                    // folders sit under the public external storage root.
                    if ((int)Build.VERSION.SdkInt >= 30)
                    {
                        folder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments), "Designs");
                    }
                    
                    // If Mkdirs fails, the next check sends control to the else branch, which
                    // releases the bitmap and returns.
                    if (!folder.Exists()) folder.Mkdirs();

                    if (folder.Exists())
                    {
                        // An existing file with the same title is overwritten, because the stream
                        // below opens with FileMode.Create.
                        Java.IO.File bmpfile = new Java.IO.File(folder, Model.Title + ".jpg");

                        FileStream fStream = new FileStream(bmpfile.AbsolutePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                        // JPEG quality 60 keeps the shared file small. The stream is closed before
                        // the share request, so the file is complete when the share sheet reads
                        // it.
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 60, fStream);
                        fStream.Close();
                        fStream.Dispose();
                        fStream = null;

                        // The bitmap is recycled as soon as it is written, because only the file
                        // path is handed on to the share request.
                        bitmap.Recycle();
                        bitmap.Dispose();
                        bitmap = null;

                        // The share sheet must be opened from the main thread. The request is
                        // queued, so this method returns before the user finishes sharing.
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                        {

                            await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareFileRequest
                            {
                                Title = "Share",
                                File = new Xamarin.Essentials.ShareFile(bmpfile.AbsolutePath),
                            });
                        });
                    }
                    else
                    {                     
                        //error - No folder
                        bitmap.Recycle();
                        bitmap.Dispose();
                        bitmap = null;
                        return;
                    }
                }
            } catch
            {
                // Failures from rendering, folder creation or writing all end here silently.
                return;
            }
        }

        /// <summary>
        /// Entry point for a user-initiated save. A design still titled "New Design" has no name
        /// yet, so it goes straight to Save As with the extra "No" option. Any other design gets a
        /// Save / Save As / Cancel list.
        /// </summary>
        public void ShowSaveChoiceDialog()
        {
            if (this.View == null) return;

            if (Model.Title == "New Design")
            {
                // bNewDesign makes the next Save call SetModelProperties even when the folder name
                // already matches the title. Save then clears the flag.
                bNewDesign = true;
                ShowSaveAsDialog(true);
            }

            else
            {
                // The dialog is built inside a post so that it is created on the UI thread after
                // the view's pending work.
                this.View.Post(() =>
                {
                    Dialog dialog = new Dialog(this.View.Context, Android.Resource.Style.Theme);

                    ListView wv = new ListView(this.View.Context);

                    string[] choices = { "Save", "Save As", "Cancel" };

                    ArrayAdapter<string> adapter = new ArrayAdapter<string>(this.View.Context, Android.Resource.Layout.SimpleListItem1, Android.Resource.Id.Text1, choices);
                    wv.Adapter = adapter;

                    wv.ItemClick += (sender, e) =>
                    {


                        // The positions follow the choices array: 0 is Save, 1 is Save As, 2 is
                        // Cancel.
                        switch (e.Position)
                        {
                            case 0: //Save

                                dialog.Dismiss();
                                ShowSaveDialog();

                                break;

                            case 1: //Save As

                                dialog.Dismiss();
                                ShowSaveAsDialog();

                                break;

                            case 2: //Cancel

                                dialog.Dismiss();

                                break;
                        }

                        dialog.Dismiss();
                    };

                    dialog.SetTitle("Save Design");

                    dialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                    dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                    // The dialog takes a third of the screen width, or half on dense screens. For
                    // example, 1080×1920 at density 3 matches the first condition and gets 540 px;
                    // 800×1280 at density 1.5 matches neither and gets 266 px.
                    int ww = Resources.DisplayMetrics.WidthPixels / 3;

                    if (((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2.0F) || (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2.0F)))
                    {
                        ww = Resources.DisplayMetrics.WidthPixels / 2;
                    }

                    // The height is the full display height. The width comes from the density rule
                    // above.
                    dialog.Window.SetLayout(ww, Resources.DisplayMetrics.HeightPixels);


                    wv.SetBackgroundColor(Color.Argb(235,200,200,200));
                    dialog.SetContentView(wv);

                    dialog.SetFeatureDrawableResource((int)WindowFeatures.LeftIcon, Resource.Mipmap.Companion_Title_Gray);
                    dialog.Window.SetGravity(GravityFlags.Center);
                    dialog.SetCanceledOnTouchOutside(true);
                    dialog.SetCancelable(true);
                    dialog.Show();

                });

                return;
            }
        }

        /// <summary>
        /// Asks whether to save changes to the named design. The answer also settles any pending
        /// back, home or show navigation. A "New Design" is sent to Save As instead, the same way
        /// ShowSaveChoiceDialog handles it.
        /// </summary>
        public void ShowSaveDialog()
        {
            if (this.View == null) return;

            if (Model.Title == "New Design")
            {
                bNewDesign = true;
                ShowSaveAsDialog(true);
            }

            else
            {
                this.View.Post(() =>
                {
                    Dialog dialog = new Dialog(this.View.Context, Android.Resource.Style.Theme);
                    // bSave is read by the DismissEvent handler below. It is the only link between
                    // the tapped choice and showing the loading view.
                    bool bSave = false;

                    // Cleared on every open, so only an explicit Cancel leaves bCancelExit true.
                    bCancelExit = false;

                    ListView wv = new ListView(this.View.Context);

                    string[] choices = { "Yes", "No", "Cancel" };

                    ArrayAdapter<string> adapter = new ArrayAdapter<string>(this.View.Context, Android.Resource.Layout.SimpleListItem1, Android.Resource.Id.Text1, choices);
                    wv.Adapter = adapter;

                    wv.ItemClick += (sender, e) =>
                    {


                        switch (e.Position)
                        {
                            case 0: //Yes - Save Current design and close dialog

                                // bSave is set before Dismiss, so the DismissEvent handler sees it
                                // and shows the loading view. The handler also clears bIsDirty
                                // before the save starts.
                                bSave = true;
                                dialog.Dismiss();
                                this.View.Invalidate();

                                // The save reads the views, so it is posted to the UI thread. It
                                // runs after the dismissal, which shows the loading view.
                                this.View.Post(() =>
                                {
                                    // bDidSave is set before SaveDesign runs. SaveDesign sets it
                                    // back to false if Save fails.
                                    bDidSave = true;
                                    SaveDesign("");
                                });

                                bCancelExit = false;

                                break;

                            case 1: //No - Clear canvas and close dialog

                                // Choosing No counts as handled: bDidSave is set so the design is
                                // treated as dealt with, and the edits are left unsaved.
                                bDidSave = true;

                                bSave = false;
                                bCancelExit = false;
                                dialog.Dismiss();

                                // Back navigates to dropdown position 2. bIsDirty is cleared so
                                // the navigation does not ask to save again.
                                if (bBackKeyPressed)
                                {
                                    bBackKeyPressed = false;
                                    bCancelExit = false;
                                    bIsDirty = false;
                                    MainActivity._legacybar.DropDownSelectedItemPosition = 2;
                                    MainActivity.SelectDropDownItem(2);

                                }

                                // Home (position 0) also clears the cached home, design and list
                                // views and forgets the last design. Because of the !bShowPressed
                                // guard, when both home and show are pending, only the show branch
                                // below runs.
                                if (bHomePressed && !bShowPressed)
                                {
                                    bHomePressed = false;
                                    bCancelExit = false;
                                    bIsDirty = false;
                                    ProPresenter.App.sLastDesign = string.Empty;

                                    MainActivity.homeView = null;
                                    MainActivity.designView = null;
                                    MainActivity.designList = null;
                                    MainActivity.presentationList = null;
                                    MainActivity._legacybar.DropDownSelectedItemPosition = 0;
                                    MainActivity.SelectDropDownItem(0);

                                }

                                // Show sets dropdown position 1 and invalidates the bar but does
                                // not call SelectDropDownItem. This differs from the back and home
                                // branches.
                                if (bShowPressed)
                                {
                                    bHomePressed = false;
                                    bShowPressed = false;
                                    bCancelExit = false;
                                    bIsDirty = false;

                                    MainActivity.homeView = null;
                                    MainActivity.designView = null;
                                    MainActivity.designList = null;
                                    MainActivity.presentationList = null;
                                    MainActivity._legacybar.DropDownSelectedItemPosition = 1;
                                    MainActivity._legacybar.Invalidate();

                                }

                                break;

                            case 2: //Cancel - close dialog

                                dialog.Dismiss();
                                // bCancelExit tells the caller that the pending exit was
                                // abandoned. Tapping outside the dialog or pressing back dismisses
                                // it without setting this flag.
                                bCancelExit = true;

                                break;
                        }

                        dialog.Dismiss();
                    };

                    string sTitle = "Save Changes To: " + Model.Title + "?";
                    dialog.SetTitle(sTitle);

                    dialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                    dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                    int nHeight = Resources.DisplayMetrics.HeightPixels;
                    int ww = Resources.DisplayMetrics.WidthPixels / 3;

                    if (((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2.0F) || (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2.0F)))
                    {
                        ww = Resources.DisplayMetrics.WidthPixels / 2;
                    }
                    dialog.Window.SetLayout(ww, nHeight);

                    wv.SetBackgroundColor(Color.Argb(235, 200, 200, 200));
                    dialog.SetContentView(wv);

                    dialog.SetFeatureDrawableResource((int)WindowFeatures.LeftIcon, Resource.Mipmap.Companion_Title_Gray);
                    dialog.Window.SetGravity(GravityFlags.Center);
                    dialog.SetCanceledOnTouchOutside(true);
                    dialog.SetCancelable(true);

                    // The handler runs on every dismissal, including outside taps and the repeated
                    // Dismiss calls. The loading view appears only when Yes set bSave.
                    dialog.DismissEvent += (sender, e) =>
                    {
                        if (bSave)
                        {

                            ProPresenter.App.ShowLoadingView("Saving design, please wait...", this.View.Context);
                            bIsDirty = false;
                        }

                    };

                    dialog.Show();

                });

                return;
            }
        }

        //Used by SaveChoice() - New design build for save as dialog
        public void ShowSaveAsDialog(bool bSaveNewDesign = false)
        {
            // Builds the Save As form with a file name entry and Save As, optional No, and Cancel
            // buttons. On a valid, unused name, it saves the design under that name. This method
            // reads this.View without a null check; the callers shown here return early when View
            // is null.
            Dialog dialog = new Dialog(this.View.Context, Resource.Style.FullHeightDialog);
            string fName = "";
            bool bSave = false;

            var nameSection = new Android.Dialog.Section { };
            var fileName = new EntryElement("File Name:", fName, 17) { };
            fileName.Hint = "File Name";
            // fName follows every edit, because the button handlers read the captured variable,
            // not the element.
            fileName.Changed += delegate
            {
                fName = fileName.Value;
            };
            nameSection.Add(fileName);

            var buttonSection = new Android.Dialog.Section { };
            var save = new Android.Dialog.ButtonElement("Save As", (o, e) =>
            {
                string newTitle;

                if (string.IsNullOrEmpty(fName))
                {
                    ProPresenter.App.ShowAlertDialog(("No File Name Entered."), "Please enter a file name to save the design.", false);
                }
                else
                {
                    //SAVE AS for DESIGN - Check File Name (new Title) - Check for illegal characters

                    newTitle = fName;
                    // Any character from GraphicsUtility's invalid list rejects the name, and the
                    // alert quotes the first such character found.
                    int nIndex = newTitle.IndexOfAny(GraphicsUtility.GetInvalidFileNameCharacters());

                    if (nIndex >= 0)
                    {
                        string alertMessage = "Invalid File Name.  The name has an invalid character of: \"" + newTitle[nIndex] + "\"";

                        ProPresenter.App.ShowAlertDialog(alertMessage, "Please re-enter file name without invalid characters.", false);

                    }

                    else
                    {
                        string path;
                        // A name is taken when a .plcd package with that title already exists in
                        // the documents folder. Library folders are not checked here;
                        // SetModelProperties replaces those.
                        path = Path.Combine(ProPresenter.App.documentDir, newTitle + ".plcd");

                        if (File.Exists(Path.Combine(ProPresenter.App.documentDir, path)))
                        {
                            string alertMessage = "Design Name '" + newTitle + "' Already Exists";
                            ProPresenter.App.ShowAlertDialog(alertMessage, "Please re-enter a new design name.", false);
                        }
                        else
                        {
                            // Same order as the Yes path in ShowSaveDialog: bSave first, then
                            // Dismiss, so the DismissEvent handler shows the loading view before
                            // the posted save runs.
                            bSave = true;
                            dialog.Dismiss();
                            this.View.Invalidate();
                            this.View.Post(() =>
                            {
                                // The action bar title is updated on the UI thread, as is the save
                                // posted after it, which reads the views.
                                MainActivity._legacybar.Title = newTitle;
                            });

                           // This post is queued after the title update, so the action bar shows
                           // the new name before SaveDesign runs. SaveDesign passes newTitle to
                           // Save, which renames Model.Title and copies the folder.
                           this.View.Post(() =>
                           {
                               bDidSave = true;
                               SaveDesign(newTitle);
                           });
                        }
                    }
                }
            });
            // Offered only for a new design. It discards the drawing and settles pending
            // navigation exactly as "No" does in ShowSaveDialog.
            var noSave = new Android.Dialog.ButtonElement("No", (o, e) =>
            {
                bDidSave = true;

                bSave = false;
                bCancelExit = false;
                dialog.Dismiss();

                if (bBackKeyPressed)
                {
                    bBackKeyPressed = false;
                    bCancelExit = false;
                    bIsDirty = false;
                    MainActivity._legacybar.DropDownSelectedItemPosition = 2;
                    MainActivity.SelectDropDownItem(2);

                }

                if (bHomePressed && !bShowPressed)
                {
                    bHomePressed = false;
                    bCancelExit = false;
                    bIsDirty = false;

                    MainActivity.homeView = null;
                    MainActivity.designView = null;
                    MainActivity.designList = null;
                    MainActivity.presentationList = null;
                    MainActivity._legacybar.DropDownSelectedItemPosition = 0;
                    MainActivity.SelectDropDownItem(0);

                }

                if (bShowPressed)
                {
                    bHomePressed = false;
                    bShowPressed = false;
                    bCancelExit = false;
                    bIsDirty = false;
                    MainActivity.homeView = null;
                    MainActivity.designView = null;
                    MainActivity.designList = null;
                    MainActivity.presentationList = null;
                    MainActivity._legacybar.DropDownSelectedItemPosition = 1;
                    MainActivity._legacybar.Invalidate();

                }

                dialog.Dismiss();

            });
            var cancel = new Android.Dialog.ButtonElement("Cancel", (o, e) =>
            {
                dialog.Dismiss();
            });

            buttonSection.Add(save);

            // do not add a no when selecting 'Save As'  bSaveNewDesign is set in the caller
            if (bSaveNewDesign) buttonSection.Add(noSave);
            // The button order is Save As, then No only when bSaveNewDesign is true, then Cancel.
            buttonSection.Add(cancel);

            var allSections = new RootElement("Save Design As") { };
            allSections.Add(nameSection);
            allSections.Add(buttonSection);

            var adapter = new DialogAdapter(this.View.Context, allSections, null);

            ListView lv = new ListView(this.View.Context);
            lv.Adapter = adapter;

            this.View.Post(() =>
            {
                // The title uses the current Model.Title, so a new design reads "Save New Design
                // As".
                string sTitle = "Save " + Model.Title + " As";
                dialog.SetTitle(sTitle);

                dialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
                dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

                int nHeight = Resources.DisplayMetrics.HeightPixels;
                int ww = Resources.DisplayMetrics.WidthPixels / 3;

                if (((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2.0F) || (Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2.0F)))
                {
                    ww = Resources.DisplayMetrics.WidthPixels / 2;
                }

                dialog.Window.SetLayout(ww, nHeight);


                lv.SetBackgroundColor(Color.Argb(235, 200, 200, 200));
                dialog.SetContentView(lv);

                dialog.SetFeatureDrawableResource((int)WindowFeatures.LeftIcon, Resource.Mipmap.Design_Title_Gray);
                dialog.Window.SetGravity(GravityFlags.Center);
                dialog.SetCanceledOnTouchOutside(true);
                dialog.SetCancelable(true);
                dialog.Show();

                // The handler is attached after Show, but inside the same posted block. It is
                // therefore in place before any button tap can dismiss the dialog.
                dialog.DismissEvent += (sender, e) =>
                {
                    if (bSave)
                    {

                        ProPresenter.App.ShowLoadingView("Saving design, please wait...", this.View.Context);
                        bIsDirty = false;
                    }
                
                };
            
            });
        }

        /// <summary>
        /// Points Model at a library folder named after title and fills it from the current
        /// BaseDirectory. Any exception is swallowed, which leaves Model as far as it got.
        /// </summary>
        void SetModelProperties(string title)
        {
            try
            {
                string directory = Path.Combine(ProPresenter.App.libraryDir, title);

                // Any existing folder or file with this name is removed first, so the copy starts
                // from an empty folder. Saving as an existing title therefore replaces that
                // library entry.
                if (Directory.Exists(directory)) //Delete Directory to make room for new directory
                {
                    Directory.Delete(directory, true);
                }

                if (File.Exists(directory)) //Delete File Library Entry for same name in Library
                {
                    File.Delete(directory);
                }

                // The folder is created before the copy, so the else branch below has a folder
                // even when there is nothing to copy.
                Directory.CreateDirectory(directory); //Create new folder in Library for this design and populate

                //Copy existing files to new directory
                if (Directory.Exists(Model.BaseDirectory))
                {
                    // The copy comes from the old BaseDirectory, so BaseDirectory must not be
                    // reassigned until after it. That is why the assignments below follow the
                    // copy.
                    MonoCross.Utilities.MXDevice.File.CopyDirectory(Model.BaseDirectory, directory, true); //true for overwrite existing

                    var files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);

                    if (files == null)  MonoCross.Utilities.MXDevice.File.CopyDirectory(Model.BaseDirectory, directory, true);
                }
                else
                {
                    //New Design Folder Create and Populate
                    MonoCross.Utilities.MXDevice.File.CreateDirectory(directory);
                }

                // From here on, Layout and the background path used by Save resolve inside the new
                // folder.
                Model.BaseDirectory = directory;
                Model.Layout = Path.Combine(directory, "layout.xml");
                Model.Title = title;

                // An empty background name defaults to "Layer1.png". This is also the core file
                // ZipFiles always packs.
                if (string.IsNullOrEmpty(Model.BasePhotograph.Image)) Model.BasePhotograph.Image = "Layer1.png";

                if (string.IsNullOrEmpty(Model.BasePhotograph.Image))
                {
                    Model.Files = Directory.GetFiles(Model.BaseDirectory, "*.png", SearchOption.AllDirectories);
                    Model.BasePhotograph.Image = "Layer1.png";
                }

                else
                {
                    //Load design/favorites item
                    var image = Model.BasePhotograph.Image.Substring(Model.BasePhotograph.Image.LastIndexOf('/') + 1);
                    // Only the file name after the last '/' is matched. For example,
                    // "x/Layer1.png" keeps every PNG under the folder whose path contains
                    // "Layer1.png".
                    Model.Files = Directory.GetFiles(Model.BaseDirectory, "*.png", SearchOption.AllDirectories);
                    Model.Files = Model.Files.Where(d => d.Contains(image)).ToArray();
                 }
            }
            catch {
                
            }
        }

        /// <summary>
        /// Packs inputFolderPath into outputPathAndFile as a zip at maximum compression, using the
        /// password when one is given. Only files in the layout, core files and, for favorites,
        /// everything found are included. Exceptions close the loading view and are rethrown to the
        /// caller.
        /// </summary>
        public void ZipFiles(string inputFolderPath, string outputPathAndFile, string password, bool bIsFavorites = false)
        {
            try
            {
                // Entry names are encoded with the device's default code page rather than
                // SharpZipLib's own default.
                ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = System.Text.Encoding.Default.CodePage; //Added this fix for compatibility with PC

                List<string> fileList = GenerateFileList(inputFolderPath); // generate file list
                List<string> realFileList = new List<string>();

                if (fileList.Count() > 0)
                {
                    for (int i = 0; i < fileList.Count(); i++)
                    {
                        string f = fileList[i].ToString();
                        // A file is kept when its path contains the ImageFileName of any item in
                        // Model.Items. Save fills Model.Items from the layer views just before
                        // calling this method.
                        bool bIsInLayout = false; //this is for old design files from pro

                        if (Model != null && Model.Items != null && Model.Items.Count() > 0)
                        {
                            for (int j = 0; j < Model.Items.Count(); j++)
                            {

                                string s = Model.Items[j].ImageFileName;

                                if (f.Contains(s))
                                { 
                                    bIsInLayout = true;
                                }

                            }
                        }

                        // Favorites packages keep every file found, regardless of the layout.
                        if (bIsFavorites) bIsInLayout = true;

                        // Layer1.png and layout.xml are always packed. FavoriteObjects.db is
                        // packed only when the title contains "Favorites".
                        if (bIsInLayout || f.Contains("Layer1.png") || f.Contains("layout.xml") || ((Model.Title.Contains("Favorites")) && (f.Contains("FavoriteObjects.db")))) //Add core files to all zips - Legacy habit from pro
                        {
                            realFileList.Add(f);
                        }
                          
                    }
                }

                // The offset strips the parent path so that each entry name starts with the design
                // folder. For example, with input "/lib/Kitchen", the parent "/lib" gives an
                // offset of 5, and "/lib/Kitchen/Layer1.png" becomes "Kitchen/Layer1.png".
                int folderOffset = Directory.GetParent(inputFolderPath).ToString().Length + 1;

                FileStream fs = null;
                byte[] buffer = null;

                ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(outputPathAndFile)); // create zip stream           
                if (zipStream == null) return;
                // The using declaration disposes the stream when the method exits, including on an
                // exception before Close is reached.
                using var zipFile = zipStream; // closed on a failure too

                // With a password set, SharpZipLib encrypts each entry written after this point.
                if (!string.IsNullOrEmpty(password)) zipStream.Password = password; // this was done for 'encryption'

                // Level 9 is the highest compression SharpZipLib offers.
                zipStream.SetLevel(9);

                //Add the root folder
                string sFolder = Model.Title;
                sFolder += "/";
                // A directory entry named after Model.Title comes first. It matches the entry
                // prefixes only when the folder name equals the title, as SetModelProperties
                // arranges.
                ICSharpCode.SharpZipLib.Zip.ZipEntry rootEntry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(sFolder);
                if (rootEntry != null) zipStream.PutNextEntry(rootEntry);

                foreach (string filePath in realFileList)
                {
                    // PutNextEntry must be called before the entry's bytes are written. Each
                    // file's data therefore follows its own entry.
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(filePath.Remove(0, folderOffset)); // makes the name in zip based on the folder
                    if (entry == null)  continue;

                    zipStream.PutNextEntry(entry);

                    //Try to add other files 
                    if (!filePath.EndsWith("/"))
                    {
                        if (File.Exists(filePath))
                        {
                            fs = File.OpenRead(filePath);
                            using var readFile = fs; // closed on a failure too

                            if (fs != null)
                            {
                                // The whole file is read into a single buffer sized to its length.
                                // The buffer is released and a collection forced after each file.
                                buffer = new byte[fs.Length];
                                fs.Read(buffer, 0, buffer.Length);
                                zipStream.Write(buffer, 0, buffer.Length);
                                fs.Close();
                                fs.Dispose();
                                fs = null;
                                buffer = null;
                                System.GC.Collect();
                            }

                        }

                    }


                }
                zipStream.Finish();
                zipStream.Close();

                zipStream = null;
                System.GC.Collect();
            }

            catch
            {
                // Any failure while listing or writing closes the loading view and is passed on,
                // so Save returns false.
                ProPresenter.App.DisposeLoadingView();
                // Rethrown so that the catch in Save returns false for a packaging failure.
                throw;
            }

        }

        /// <summary>
        /// Returns all file paths under Dir, recursively, with the files in a folder listed before
        /// those in its subfolders.
        /// </summary>
        private static List<String> GenerateFileList(string Dir)
        {
            List<string> fileList = new List<string>();
            foreach (string file in Directory.GetFiles(Dir, "*.*"))
            {
                fileList.Add(file);
            }

            foreach (string dir in Directory.GetDirectories(Dir))
            {
                foreach (var item in GenerateFileList(dir))
                {
                    fileList.Add(item);
                }

                // The count covers everything gathered so far, including Dir's own files. A
                // subfolder is therefore deleted only while no file at all has been found. For
                // example, if Dir holds a.png, an empty subfolder is kept.
                if (fileList.Count() < 1) Directory.Delete(dir);
            }

            return fileList;
        }

        #endregion
        #region
        public void DoSave()
        {
        }
        #endregion
        #region Save Current Design - Regular Save

        /// <summary>
        /// Runs the full save on the UI thread, which Save needs to read the views. On success it
        /// writes the thumbnail, clears the dirty flags, announces the package to the media scanner
        /// and carries out any pending navigation. An empty sFileName keeps the current title.
        /// </summary>
        public void SaveDesign(string sFileName)
        {
            try
            {
                // When Save fails, no thumbnail or navigation happens; the design counts as
                // unsaved again and the loading view closes.
                if (Save(false, false, sFileName) == false)
                {
                    bDidSave = false;
                    ProPresenter.App.DisposeLoadingView();
                    return;
                }

                int nHeight = Resources.DisplayMetrics.HeightPixels;
                // Screens under 1300 px tall get a 200 px thumbnail, all others 400 px. For
                // example, 1280 gives 200 and 1920 gives 400.
                if (nHeight < 1300) nHeight = 200; else nHeight = 400; //Small or Large Thumbnail from your old friend pro

                // The thumbnail is written after Save, so it reflects the layout and background
                // that Save has just updated.
                SaveProjectThumbnail(nHeight);

                bIsDirty = false;
                bIsBackgroundDirty = false;

                ProPresenter.App.DisposeLoadingView();

                bCancelExit = false;
                bIsDirty = false;

                // This is the same .plcd path that Save packages into, so it exists only when
                // packaging succeeded.
                string path = Path.Combine(ProPresenter.App.documentDir, Model.Title + ".plcd");

                if (File.Exists(path))
                {
                    // The media scanner broadcast makes the new package visible to other apps and
                    // to USB browsing without a rescan.
                    Android.Net.Uri contentUri = Android.Net.Uri.FromFile(new Java.IO.File(path));
                    this.View.Context.SendBroadcast(new Android.Content.Intent(Android.Content.Intent.ActionMediaScannerScanFile, contentUri));
                }

                // Each navigation is posted to the view, so it runs after the save. Dropdown
                // position 2 is used for back, 0 for home and 1 for show.
                if (bBackKeyPressed)
                {
                    bBackKeyPressed = false;
                    bCancelExit = false;
                    bIsDirty = false;
                    ProPresenter.App.sLastDesign = string.Empty;

                    this.View.Post(() =>
                    {
                        MainActivity._legacybar.DropDownSelectedItemPosition = 2;
                        MainActivity.SelectDropDownItem(2);
                    });

                }

                if (bHomePressed)
                {
                    bHomePressed = false;
                    bCancelExit = false;
                    bIsDirty = false;
                    ProPresenter.App.sLastDesign = string.Empty;

                    this.View.Post(() =>
                    {
                        MainActivity.homeView = null;
                        MainActivity.designView = null;
                        MainActivity.designList = null;
                        MainActivity.presentationList = null;
                        MainActivity._legacybar.DropDownSelectedItemPosition = 0;
                        MainActivity.SelectDropDownItem(0);
                    });

                }

                if (bShowPressed)
                {
                    bShowPressed = false;
                    bCancelExit = false;
                    bIsDirty = false;
                    ProPresenter.App.sLastDesign = string.Empty;

                    this.View.Post(() =>
                    {
                        MainActivity.homeView = null;
                        MainActivity.designView = null;
                        MainActivity.designList = null;
                        MainActivity.presentationList = null;
                        MainActivity._legacybar.DropDownSelectedItemPosition = 1;
                        MainActivity._legacybar.Invalidate();
                    });

                }

                // A young-generation .NET collection and a Java GC request follow, to reclaim the
                // bitmaps and buffers used during the save.
                GC.Collect(1);
                Java.Lang.JavaSystem.Gc();


            }
            catch
            {
                // Any exception after Save succeeded only closes the loading view. The dirty and
                // navigation flags stay as they were at the failure.
                ProPresenter.App.DisposeLoadingView();
            }
        }


        /// <summary>
        /// Writes the current design to disk: it renames and copies the folder when needed,
        /// rebuilds Model.Items from the layer views, saves a changed background, serializes
        /// layout.xml and zips the folder to a .plcd. It returns false when Model or Items is null,
        /// when packaging fails, or on any other exception.
        /// </summary>
        private bool Save(bool popWhenComplete, bool bNew, string sFilename)
        {
            if (Model == null) return false;
            if (Model.Items == null) return false;

            try
            {
                // The new title must be set first, because the folder check and SetModelProperties
                // below both read Model.Title.
                if (!string.IsNullOrEmpty(sFilename)) Model.Title = sFilename;

                //Base Directory name does not currently equal design name

                if (Model.BaseDirectory.Substring(Model.BaseDirectory.LastIndexOf('/') + 1) != Model.Title || bNewDesign)
                {
                    // Runs when the last path segment differs from the title or for a new design.
                    // For example, BaseDirectory "/lib/Kitchen" with title "Kitchen2" copies the
                    // files into "/lib/Kitchen2".
                    try //New or Copy with New Title or Save As Logic - Create New Folder for new design or copy existing design files to new directory
                    {
                        SetModelProperties(Model.Title);
                    }
                    catch { }
                }


                // Cleared after one use, so later saves of the same design skip the copy.
                bNewDesign = false; // set back to false - only going to use once for 'new designs'
                ProPresenter.App.sLastDesign = Model.Title;

                if (!string.IsNullOrEmpty(Model.Title))
                {
                    // Items are rebuilt from the layer views, so an item whose view was removed is
                    // dropped from the layout.
                    Model.Items.Clear();

                    // A zero scale would make every division below produce infinity, so it falls
                    // back to 1.
                    if (fImageScale == 0) fImageScale = 1;

                    //work with view and layers
                    View vGroup = ((ViewGroup)this.View as HVScrollView).GetChildAt(0);

                    // Child 0 of the layer container is the background ImageView, and children
                    // from 1 onward are the layers.
                    if (vGroup != null && vGroup.GetType() == typeof(LayerRelativeView) && ((ViewGroup)vGroup as LayerRelativeView).ChildCount > 0)
                    {
                        //grab the dirty background image and save it to disk

                        if (bIsBackgroundDirty)
                        {
                            View view = ((ViewGroup)vGroup as LayerRelativeView).GetChildAt(0);

                            if (view != null && view.GetType() == typeof(ImageView))
                            {
                                // The drawing cache is copied to RGB565, which has no alpha
                                // channel, so the background is saved opaque.
                                Bitmap bitmap = ((view as ImageView).GetDrawingCache(true)).Copy(Bitmap.Config.Rgb565, true);

                                if (bitmap != null && bitmap.Width > 0 && bitmap.Height > 0)
                                {
                                    // The bitmap is scaled back to image size. For example,
                                    // 1000×800 on screen at scale 2 becomes 500×400.
                                    int nW = (int)Math.Round(bitmap.Width / fImageScale);
                                    int nH = (int)Math.Round(bitmap.Height / fImageScale);

                                    if (bitmap != null)
                                    {
                                        // After scaling, the on-screen copy is released, and only
                                        // the scaled bitmap is kept and written.
                                        Bitmap bmBitmap = GraphicsUtility.ScaleBitmapXY(bitmap, nW, nH, true, 1);

                                        if (bmBitmap != null)
                                        {
                                            if (bitmap != null)
                                            {
                                                bitmap.Recycle();
                                                bitmap.Dispose();
                                                bitmap = null;
                                            }

                                            bitmap = bmBitmap.Copy(Bitmap.Config.Rgb565, true);

                                            if (bitmap != null && bitmap.Width > 0 && bitmap.Height > 0)
                                            {
                                                if (bmBitmap != null)
                                                {
                                                    bmBitmap.Recycle();
                                                    bmBitmap.Dispose();
                                                    bmBitmap = null;
                                                }

                                            }
                                        }
                                    }

                                    // The PNG is written at quality 100 over BasePhotograph.Image
                                    // inside the current BaseDirectory, after any folder copy.
                                    FileStream fs = new FileStream(Path.Combine(Model.BaseDirectory, Model.BasePhotograph.Image), FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, fs);
                                    fs.Close();
                                    fs.Dispose();
                                    fs = null;

                                    bitmap.Recycle();
                                    bitmap.Dispose();
                                    bitmap = null;
                                }
                            }
                        }


                        //loop through the layers
                        for (int i = 1; i < ((ViewGroup)vGroup as LayerRelativeView).ChildCount; i++)
                        {
                            // The loop starts at 1 to skip the background. handleView is excluded,
                            // so the selection handle is never saved as a layer.
                            View view = ((ViewGroup)vGroup as LayerRelativeView).GetChildAt(i);

                            if (view != null && view.GetType() == typeof(LayerImageView) && view != handleView)
                            {
                                // Sizes and positions are converted from screen to image units.
                                // For example, at scale 2 a width of 300 becomes 150, and X 260
                                // with offset 60 becomes 100.
                                float fWidth = (float)Math.Round((view as ImageView).Width / fImageScale);
                                float fHeight = (float)Math.Round((view as ImageView).Height / fImageScale);
                                float fX = (float)Math.Round(((view as ImageView).GetX() - nViewXOffset) / fImageScale);
                                float fY = (float)Math.Round((view as ImageView).GetY() / fImageScale);

                                (view as LayerImageView).dItem.Width = fWidth;
                                (view as LayerImageView).dItem.Height = fHeight;
                                (view as LayerImageView).dItem.X = fX;
                                (view as LayerImageView).dItem.Y = fY;
                                (view as LayerImageView).dItem.Position = new System.Drawing.PointF(fX, fY);
                                (view as LayerImageView).dItem.Size = new System.Drawing.SizeF(fWidth, fHeight);
                                (view as LayerImageView).dItem.ImageDirectory = Path.Combine(ProPresenter.App.libraryDir, Model.Title);

                                // The view's own dItem is added, so the model and the view share
                                // one item object.
                                Model.Items.Add((view as LayerImageView).dItem); //Add the image to the design model
                                
                            }
                        }
                    }
                }

                
                FileStream fst = null;

                try //SaveXml();
                {
                    // The old layout is deleted before writing, so no leftover content remains if
                    // the new XML is shorter.
                    if (File.Exists(Model.Layout)) File.Delete(Model.Layout);

                    fst = new FileStream(Model.Layout, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                    XmlSerializer xs = new XmlSerializer(typeof(InteractiveDesign));

                    if (fst == null || xs == null) return false;

                    xs.Serialize(fst, Model);

                }
                finally
                {
                    if (fst != null)
                    {
                        fst.Close(); //Close serializer and dispose

                        fst.Dispose();
                        fst = null;
                    }
                }


                // sourcePath is built here but not read later in this method.
                string sourcePath = Path.Combine(Model.BaseDirectory, Model.BasePhotograph.Image);
                string targetPath = Path.Combine(ProPresenter.App.documentDir, Model.Title + ".plcd");

                // Any previous package is always deleted, so the branch below always rebuilds it
                // from the folder.
                if (MonoCross.Utilities.MXDevice.File.Exists(targetPath)) File.Delete(targetPath); //Always delete the document file

                if (!MonoCross.Utilities.MXDevice.File.Exists(targetPath)) //Save regular
                {
                    string newdir = Path.Combine(ProPresenter.App.libraryDir, Model.Title);

                    try  //Package for Document Folder
                    {
                        // A folder without layout.xml gets the Favorites copy. This gives the
                        // package a layout file to include.
                        if (!File.Exists(Path.Combine(newdir, "layout.xml")))
                        {
                            //Copy Favorites Default if new design at this point
                            string sourcedir = Path.Combine(ProPresenter.App.libraryDir, "Favorites");
                            string sPath = Path.Combine(sourcedir, "layout.xml");
                            string newPath = Path.Combine(newdir, "layout.xml");

                            if (File.Exists(sPath)) File.Copy(sPath, newPath, true);
                        }

                        // The same rule applies to the background: a missing Layer1.png is taken
                        // from the Favorites folder.
                        if (!File.Exists(Path.Combine(newdir, "Layer1.png")))
                        {
                            //Copy Favorites Default if new design at this point
                            string sourcedir = Path.Combine(ProPresenter.App.libraryDir, "Favorites");
                            string sPath = Path.Combine(sourcedir, "Layer1.png");
                            string newPath = Path.Combine(newdir, "Layer1.png");

                            if (File.Exists(sPath)) File.Copy(sPath, newPath, true);
                        }

                        //Use Password for "encryption" of the packaged design
                        string sPassword = "_Companion_#V18.0#";
                        // A packaging failure makes Save return false.
                        ZipFiles(newdir, targetPath, sPassword, false);

                
                    }

                    catch
                    {
                        // ZipFiles rethrows its failures, so a failed package lands here and the
                        // save reports false.
                        ProPresenter.App.DisposeLoadingView();
                        return false;
                    }


                }

                // The same forced collection as in SaveDesign runs here before Save returns
                // success.
                GC.Collect(1);
                Java.Lang.JavaSystem.Gc();
                return true;

            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
