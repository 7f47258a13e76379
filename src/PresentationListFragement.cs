/*
 * Lists the PDF and MP4 files in the app's document folder and lets the user open, delete or
 * download them. The adapter reads its count live from the same PresentationList that is the
 * fragment's Model, so rebuilds and deletions appear after NotifyDataSetChanged. A tap opens the
 * file in an external viewer or, once SetDeleteMode has armed the static one-shot flag, asks to
 * delete it; a long press always asks. OnStart publishes the fragment through MainActivity's
 * static presentationList, and OnStop and OnDestroy clear it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MonoCross.Droid;
using MonoCross.Navigation;
using Rebex.IO.Compression;
using MonoCross.Utilities;
using Android.Graphics;
using ProPresenter;

namespace TelnoBex.Droid
{
    public class PresentationListFragement : MXListFragmentView<PresentationList>
    {
        /// <summary>
        /// Adapter over a PresentationList. Count is overridden to read Items each time, so the
        /// count passed to the base constructor is not what the list shows.
        /// </summary>
        class DesignListAdapter : ArrayAdapter<PresentationList>
        {
            public PresentationList Items { get { return _items; } set { _items = value; } }
            PresentationList _items = null;

            public DesignListAdapter(Context context, int textViewResourceId, PresentationList items)
                : base(context, textViewResourceId, items.Count)
            {
                _items = items;
            }

            /// <summary>
            /// Reuses convertView when given, else inflates a row. The icon is the PDF one when the
            /// lower-cased full path contains ".pdf" anywhere, else the movie one. Any exception
            /// returns the view as far as it was filled, which is null if inflation failed.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View v = null;
                try
                {
                    v = convertView;
                    if (v == null)
                    {
                        LayoutInflater vi = (LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);
                        v = vi.Inflate(Resource.Layout.presentation_list_item, null);
                    }
                    PresentationItem h = Items[position];

                    if (h != null)
                    {
                        TextView p = v.FindViewById(Resource.Id.header) as TextView;
                        TextView tvPath = v.FindViewById(Resource.Id.path) as TextView;

                        ImageView imgType = v.FindViewById(Resource.Id.ImageView_Type) as ImageView;

                        p.SetTypeface(null, TypefaceStyle.Bold);

                        p.SetText(h.PresentationName, TextView.BufferType.Normal);
                        tvPath.SetText(h.TypeOfPresentation.ToString(), TextView.BufferType.Normal);
                        p.TextSize = 20;
                        string s = h.FullFileName;
                        s = s.ToLower();
                        if (s.Contains(".pdf"))
                            imgType.SetImageResource(Resource.Drawable.pdf0320);
                        else
                            imgType.SetImageResource(Resource.Drawable.movie0320);

                    }
                    return v;
                }
                catch
                {
                    return v;
                }
                
            }

            public override int Count
            {
                get { return Items.Count; }
            }

        }



        DesignListAdapter _adapter;
        EventHandler<AdapterView.ItemLongClickEventArgs> _longClick;
        /// <summary>
        /// Static, so it is shared by all instances. A tap consumes it, and start, stop and the
        /// dialogs reset it.
        /// </summary>
        public static bool bDeleteMode = false;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
			bDeleteMode = false;
            try
            {
                // Registration failures are ignored, so the fragment still builds its list.
                MXContainer.AddView<PresentationList>(this);
            }
            catch (Exception e) { }

            SetHasOptionsMenu(true); //Tell the OnCreateOptionsMenu() method that we want to populate the menu.

            // The adapter is created only once and bound to Model itself. Removing from
            // _adapter.Items therefore removes from Model, until OnViewModelChanged swaps Items.
            if (this.ListAdapter == null)
                this.ListAdapter = _adapter = new DesignListAdapter(this.Activity, 0, this.Model);
        }

        public override void OnListItemClick(ListView l, View v, int position, long id)
        {
            base.OnListItemClick(l, v, position, id);

            string sFile = Model[position].FullFileName;
            // The flag is cleared before the dialog opens, so only the tap right after
            // SetDeleteMode asks to delete.
            if (bDeleteMode)
            {
                bDeleteMode = false;
                string sPres = Model[position].PresentationName;
                AlertDialog.Builder builder1 = new AlertDialog.Builder(ProPresenter.App._lastcontext);

                // On Yes, removes the row at the tapped position and deletes the file at its full
                // path if it still exists. The item is looked up by that position when Yes is
                // pressed.
                builder1.SetPositiveButton("Yes", delegate (object sender3, DialogClickEventArgs e3)
                {
                    PresentationItem p = this._adapter.Items[position];
                    this._adapter.Items.Remove(p);
                    this._adapter.NotifyDataSetChanged();

                    string sMovieFile = System.IO.Path.Combine(ProPresenter.App.documentDir, System.IO.Path.GetFileName(sFile));
                    if (System.IO.File.Exists(sFile))
                    {
                        System.IO.File.Delete(sFile);
                    }

                });
                builder1.SetNegativeButton("No", delegate (object sender3, DialogClickEventArgs e3)
                {
                    bDeleteMode = false;
                });
                var sTitle = "Delete: " + sPres + "?";
                var sMessage = "Do you want to permanently delete:\n" + sPres + "?";
                builder1.SetTitle(sTitle);
                builder1.SetMessage(sMessage);
                builder1.SetCancelable(true);
                builder1.Create().Show();
				bDeleteMode = false;
            }
            else
            {
                sFile = sFile.ToLower();
                // Fallback type when the name shows neither extension. .pdf is tested after .mp4,
                // so a path containing both gets application/pdf; "talk.MP4" becomes video/mp4.
                string mimeType = "application/*";
                if (sFile.Contains(".mp4"))
                    mimeType = "video/mp4";
                if (sFile.Contains(".pdf"))
                    mimeType = "application/pdf";
                var file = new Java.IO.File(Model[position].FullFileName);
                // A file URI to the full path is handed to whichever activity handles ActionView
                // for that type.
                var uri = Android.Net.Uri.FromFile(file);
                var intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(uri, mimeType);
                intent.SetFlags(ActivityFlags.ClearTop);

                try
                {
                    this.StartActivity(intent);
                    file.Dispose();
                }
                catch (System.Exception e1)
                {
                    // A missing viewer or any other start failure shows a short toast instead of
                    // throwing.
                    Toast.MakeText(this.View.Context, "Could not start " + mimeType + " viewer.", ToastLength.Short).Show();
                }
            }
        }

        public override void Render()
        {
        }

        /// <summary>
        /// Points the adapter at the new list without notifying it.
        /// </summary>
        public override void OnViewModelChanged(object model)
        {
            _adapter.Items = (PresentationList)model;
        }

        public override void OnStart()
        {
            base.OnStart();
			ListView.LongClickable = true;
            // OnStop and OnDestroy clear this static reference again.
            MainActivity.presentationList = this;
            MainActivity.SetPresentationListBar();
            MainActivity._legacybar.DropDownSelectedItemPosition = 1;
            MainActivity._legacybar.Invalidate();

            // The handler of an earlier start is removed first, so a long press shows one dialog.
            ListView.ItemLongClick -= _longClick;
            ListView.ItemLongClick += _longClick = delegate (object o, AdapterView.ItemLongClickEventArgs e)
            {
                int nPos = e.Position;

                // A negative position is ignored.
                if(nPos < 0)
                    return;

                string sFile = Model[nPos].FullFileName;
                string sPres = Model[nPos].PresentationName;
                AlertDialog.Builder builder1 = new AlertDialog.Builder(ProPresenter.App._lastcontext);

                // Same delete as a tap in delete mode: removes the row at nPos and deletes its
                // file if present.
                builder1.SetPositiveButton("Yes", delegate (object sender3, DialogClickEventArgs e3)
                {
                    PresentationItem p = this._adapter.Items[nPos];
                    this._adapter.Items.Remove(p);
                    this._adapter.NotifyDataSetChanged();

                    string sMovieFile = System.IO.Path.Combine(ProPresenter.App.documentDir, System.IO.Path.GetFileName(sFile));
                    if (System.IO.File.Exists(sFile))
                    {
                        System.IO.File.Delete(sFile);
                    }

                });
                builder1.SetNegativeButton("No", delegate (object sender3, DialogClickEventArgs e3)
                {
                    bDeleteMode = false;
                });
                var sTitle = "Delete: " + sPres + "?";
                var sMessage = "Do you want to permanently delete:\n" + sPres + "?";
                builder1.SetTitle(sTitle);
                builder1.SetMessage(sMessage);
                builder1.SetCancelable(true);
                builder1.Create().Show();
                bDeleteMode = false;
            };
        }

        public override void OnDestroy()
        {
            MainActivity.presentationList = null;
            base.OnDestroy();
        }
        /// <summary>
        /// Also disarms delete mode, so it does not survive leaving the screen.
        /// </summary>
        public override void OnStop()
        {
            MainActivity.presentationList = null;
            bDeleteMode = false;
            base.OnStop();
        }

        /// <summary>
        /// Arms delete mode for the next tap only.
        /// </summary>
        public void SetDeleteMode()
        {
            bDeleteMode = true;
        }

        /// <summary>
        /// Asks before copying; when the file exists it is replaced once the new copy is complete.
        /// The download starts one second later, after the loading view is up, on a pool thread.
        /// </summary>
        public void DownloadDropboxPresentation(string sUrl, string sFilepath, bool bConfirmed = false)
        {
            var sPres = System.IO.Path.GetFileName(sFilepath);
            if (System.IO.File.Exists(sFilepath))
            {
                // An existing file asks to overwrite, a new one asks to copy. Each Yes shows the
                // loading view and schedules the download; No does nothing.
                AlertDialog.Builder builder1 = new AlertDialog.Builder(this.View.Context);

                builder1.SetPositiveButton("Yes", delegate (object sender, DialogClickEventArgs e)
                {
                    try
                    {
                        this.Activity.RunOnUiThread(() =>
                        {
                             ProPresenter.App.ShowLoadingView("Downloading from Dropbox\nPlease wait...", this.View.Context);
                        });
                        // DownloadFile runs on a pool thread, into a side file that takes the old
                        // one's place only once complete. Failures are swallowed, and the loading
                        // view is closed either way.
                        this.View.PostDelayed(() =>
                        {
                            ThreadPool.QueueUserWorkItem((object state) =>
                            {
                                try
                                {
                                    WebClient webClient = new WebClient();
                                    webClient.DownloadFile(sUrl, sFilepath + ".part");
                                    System.IO.File.Delete(sFilepath);
                                    System.IO.File.Move(sFilepath + ".part", sFilepath);
                                    // The list is rebuilt on the UI thread because the rebuild
                                    // notifies the adapter.
                                    this.Activity.RunOnUiThread(RebuildFileList);
                                }
                                catch
                                {
                                }
                                ProPresenter.App.DisposeLoadingView();
                            });
                        }, 1000);
                    }
                    catch
                    {
                        // This catch only sees failures while scheduling; errors in the download
                        // itself are caught on the pool thread.
                        ProPresenter.App.DisposeLoadingView();
                    }

                });
                builder1.SetNegativeButton("No", delegate (object sender, DialogClickEventArgs e)
                {

                });
                var sMessage = "Overwrite existing file in TelnoBex documents?";
                builder1.SetTitle(sPres);
                builder1.SetMessage(sMessage);
                builder1.SetCancelable(true);
                builder1.Create().Show();
            }
            else
            {
                AlertDialog.Builder builder1 = new AlertDialog.Builder(this.View.Context);
                builder1.SetPositiveButton("Yes", delegate (object sender, DialogClickEventArgs e)
                {
                    try
                    {
                        this.Activity.RunOnUiThread(() =>
                            {
                                ProPresenter.App.ShowLoadingView("Downloading from Dropbox\nPlease wait...", this.View.Context);
                            });
                        this.View.PostDelayed(() =>
                      {
                          ThreadPool.QueueUserWorkItem((object state) =>
                          {
                              try
                              {
                                  WebClient webClient = new WebClient();
                                  // A new file is downloaded straight to its final path, with no
                                  // side file.
                                  webClient.DownloadFile(sUrl, sFilepath);
                                  this.Activity.RunOnUiThread(RebuildFileList);
                              }
                              catch
                              {
                              }
                              ProPresenter.App.DisposeLoadingView();
                          });
                      }, 1000);
                    }
                    catch
                    {
                        ProPresenter.App.DisposeLoadingView();
                    }
                });
                builder1.SetNegativeButton("No", delegate (object sender, DialogClickEventArgs e)
                {

                });
                var sMessage = "Copy file to TelnoBex documents?";
                builder1.SetTitle(sPres);
                builder1.SetMessage(sMessage);
                builder1.SetCancelable(true);
                builder1.Create().Show();
            }
        }
        /// <summary>
        /// Must run after OnActivityCreated, since it notifies _adapter. Clears Model and refills
        /// it from the document folder: each name ending in .mp4 or .pdf, compared in lower case,
        /// becomes an item, and other files are skipped. The display name is the path with
        /// documentDir and one separator cut off, so "/docs/talk.pdf" under "/docs" gives
        /// "talk.pdf". The cut assumes every returned name starts with documentDir.
        /// </summary>
        public void RebuildFileList()
        {
            if (Model == null)
                Model = new PresentationList();

            if (Model != null)
            {
                Model.Clear();
                string[] files = MonoCross.Utilities.MXDevice.File.GetFileNames(ProPresenter.App.documentDir);
                foreach (string file in files)
                {
                    if (file.ToLower().EndsWith(".mp4"))
                    {
                        Model.Add(new PresentationItem()
                        {
                            TypeOfPresentation = ProPresenter.PresentionType.mp4movie,
                            FullFileName = file,
                            PresentationName = file.Substring(ProPresenter.App.documentDir.Length + 1)
                        });
                    }
                    if (file.ToLower().EndsWith(".pdf"))
                    {
                        Model.Add(new PresentationItem()
                        {
                            TypeOfPresentation = ProPresenter.PresentionType.pdf,
                            FullFileName = file,
                            PresentationName = file.Substring(ProPresenter.App.documentDir.Length + 1)
                        });
                    }
                }

                _adapter.NotifyDataSetChanged();
            }

        }

        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

        }
    }
}
