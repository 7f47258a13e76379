/*
 * Manages the design editor fragment's lifecycle and flattens its layers into bitmaps. The
 * editor's root view is an HVScrollView whose first child is a LayerRelativeView; inside it, index
 * 0 holds a plain ImageView with the background, and the layers are LayerImageView children.
 * BuildProjectImage copies that background and then either draws each layer onto it (mirrored,
 * trimmed and rotated from its dItem) or draws a border instead. MakeBeforeObject uses the border
 * form to add a scaled "Before Image" layer. The lifecycle overrides check that Model loaded, keep
 * MainActivity's static references and action bar in step, replay pending flips, save on stop, and
 * release bitmaps, popups and the model on teardown. They share fields such as bIsDirty, bDidSave,
 * selectedView, handleView and the pop/adpop/popseek popups, and most of them swallow every
 * exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using AndroidX.Core.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.App;
using Android.OS;
using Android.Widget;
using ProPresenter;
using Android.Gms.Ads;
using Android.Gms.Ads.Formats;
using Java.Lang;
using Java.IO;
using Android.Content.Res;
using Android.Content.PM;
using Android.Content;
using Android.Hardware;
using Android.Renderscripts;
using Android.Graphics;
using Java.Nio;
using Java.Security;
using Java.Util;
using Environment = System.Environment;
using File = System.IO.File;
using Double = System.Double;
using System.Drawing;
using Android.Views.Animations;
using Android.Speech.Tts;
using RectF = Android.Graphics.RectF;
using static Android.Provider.Telephony;
using Android.Media;
using Exception = Java.Lang.Exception;
using Boolean = Java.Lang.Boolean;
using Thread = Java.Lang.Thread;
using Uri = Android.Net.Uri;
using Java.Lang;
using AndroidX.Core.Util;
using Float = Java.Lang.Float;
using Java.Interop;
using Java.Util.Concurrent;
using Paint = Android.Graphics.Paint;
using Font = ProPresenter.Font;
using Color = Android.Graphics.Color;
using PointF = System.Drawing.PointF;
using static Android.Graphics.Bitmap;
using Bitmap = Android.Graphics.Bitmap;
using MonoCross.Droid;
using Android.Text;
using Android.Text.Style;
using Android.Text.Method;

using String = System.String;
using Task = System.Threading.Tasks.Task;
using Android.Provider;
using Plugin.InAppBilling;
using static Android.Media.Image;

namespace TelnoBex.Droid
{
	public partial class InteractiveDesignActivity : MXFragmentView<InteractiveDesign>
	{
		/// <summary>
		/// Asks BuildProjectImage for the bordered background alone, shrinks it, writes it as a
		/// PNG, appends a DesignItem to Model.Items, adds a matching LayerImageView at the left
		/// offset and top edge, then selects it with the handle. It does nothing when View is null
		/// or no snapshot can be built, and any exception leaves whatever steps already ran in
		/// place.
		/// </summary>
		public void MakeBeforeObject()
		{
			try
			{
				if (View != null)
				{
					Bitmap bit = BuildProjectImage(true);
					if (bit != null)
					{
						// These flags mark the design as changed and unsaved, so the !bDidSave
						// check in OnStop will save it.
						bIsDirty = true;
						bDidSave = false;
						LayerImageView imv = new LayerImageView(View.Context, this);
						imv.SetAdjustViewBounds(true);
						imv.SetScaleType(ImageView.ScaleType.FitXy);
						imv.SetBackgroundColor(Color.Transparent);

						// The target width is a quarter of the snapshot width; for example, a
						// 1600-pixel-wide background asks ScaleBitmapWithAspect for a
						// 400-pixel-wide icon.
						float wid = bit.Width * 0.25f;
						Bitmap icon = GraphicsUtility.ScaleBitmapWithAspect(bit, wid, false);

						imv.SetImageBitmap(icon);
						imv.LayoutParameters = new RelativeLayout.LayoutParams(icon.Width, icon.Height);

						imv.SetX(nViewXOffset);
						imv.SetY(0);
						imv.DrawingCacheEnabled = true;

						DesignItem item = new DesignItem();
						item.Size = new SizeF(icon.Width, icon.Height);
						item.Position = new PointF(nViewXOffset, 0);
						item.IsHidden = 0;
						item.IsLocked = 0;
						item.IsPattern = 0;
						item.Width = icon.Width;
						item.Height = icon.Height;
						item.Common = "Before Image";
						item.Name = "Before Image";
						item.ObjectID = -1;
						item.PictureIndex = -1;
						// The file path is ImageDirectory combined with the relative
						// ImageFileName. The same relative name is combined again below to write
						// the file, so the two must stay in step.
						item.ImageDirectory = Model.BaseDirectory;
						item.ImageFileName = "Misc/Before Image.png";

						// The Misc folder is created first because a FileStream cannot create a
						// file in a directory that does not exist.
						string dir = System.IO.Path.Combine(Model.BaseDirectory, "Misc");
						string filepath = System.IO.Path.Combine(Model.BaseDirectory, item.ImageFileName);
						if (!Directory.Exists(dir))
							Directory.CreateDirectory(dir);

						// FileMode.Create overwrites any earlier Before Image. Repeated calls
						// therefore share one file, while each call still adds its own item to
						// Model.Items.
						FileStream fs = new FileStream(filepath, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite);
						icon.Compress(Bitmap.CompressFormat.Png, 100, fs);
						fs.Close();
						fs.Dispose();
						fs = null;

						Model.Items.Add(item);

						// The view gets a clone of the item rather than the Model entry itself.
						// Size, Position, Width and Height are set again on the clone explicitly.
						imv.dItem = (DesignItem)item.Clone();
						imv.dItem.Size = item.Size;
						imv.dItem.Position = item.Position;
						imv.dItem.Width = item.Width;
						imv.dItem.Height = item.Height;

						// If the first child of the scroll view is not exactly a
						// LayerRelativeView, the PNG and the model item still exist, but no view
						// is shown for them.
						View child = ((HVScrollView)View).GetChildAt(0);
						if (child != null && child.GetType() == typeof(LayerRelativeView))
						{
							((LayerRelativeView)child).AddView(imv);
						}

						// The full-size snapshot is released once the scaled icon has been written
						// and handed to the new view.
						bit.Recycle();
						bit.Dispose();
						bit = null;

						System.GC.Collect(1);
						Java.Lang.JavaSystem.Gc();

						if (handleView != null)
						{
							selectedView = imv;
							selectedView.bSelected = true;

							// The handle frame extends nGlobalHandleSize past every side of the
							// item. With a handle size of 20, an offset of 0 and a 400 by 300
							// item, it gets position -20,-20 and size 440 by 340.
							handleView.Scale(0 - nGlobalHandleSize + nViewXOffset, 0 - nGlobalHandleSize, (int)item.Width + (nGlobalHandleSize * 2), (int)item.Height + (nGlobalHandleSize * 2));

							// Showing the handle is posted to the view's queue, so it runs after
							// this method and the AddView above have returned.
							View.Post(() =>
							{
								handleView.Visibility = ViewStates.Visible;
								handleView.Enabled = true;
								handleView.bSelected = true;
								handleView.BringToFront();
								View.Invalidate();
								MainActivity.ShowObjectIcon();
							});
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// If Model is null or has neither Files nor Items, the design is treated as failed to
		/// load. The method clears MainActivity's view references, selects drop-down entry 2, shows
		/// a toast and stops. Otherwise it registers this fragment as designView, sets the bar
		/// title and lock icon from settings, and starts ads.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();
			try
			{
				// A Model with either Files or Items set passes this check; only a null Model, or
				// one where both are null, takes the failure path.
				if (Model == null || (Model != null && Model.Files == null && Model.Items == null))
				{
					// not loaded in modelview
					App.DisposeLoadingView();
					MainActivity.homeView = null;
					MainActivity.designView = null;
					MainActivity.designList = null;
					MainActivity.presentationList = null;
					MainActivity._legacybar.DropDownSelectedItemPosition = 2;
					MainActivity.SelectDropDownItem(2);

					Activity.RunOnUiThread(() =>
					{
						Toast.MakeText(ProPresenter.App._lastcontext, "Couldn't open design, it may be corrupt. Please try another design", ToastLength.Long).Show();
					});

					return;
				}

				MainActivity.designList = null;

				MainActivity.designView = this;
				MainActivity._legacybar.Title = Model.Title;

				MainActivity.SetDesignViewBar();

				ProPresenter.App.DisposeLoadingView();

				// The lock action's icon follows the LockBackground setting, so it shows the
				// current lock state each time the fragment starts.
				if (ProPresenter.App.Settings.LockBackground)
					MainActivity._legacybar.SetActionAtMenuIdIcon(Resource.Id.action_design_lock, Resource.Drawable.icons63);
				else
					MainActivity._legacybar.SetActionAtMenuIdIcon(Resource.Id.action_design_lock, Resource.Drawable.lock31);

				StartAdMob(View);

			}
			catch { }
		}

		/// <summary>
		/// Repeats the same load check as OnStart. It then applies the first zoom once, offers the
		/// camera for new designs, and replays layer flips recorded in _FlipList.
		/// </summary>
		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			if (Model == null || (Model != null && Model.Files == null && Model.Items == null))
			{
				// not loaded in modelview
				App.DisposeLoadingView();
				MainActivity.homeView = null;
				MainActivity.designView = null;
				MainActivity.designList = null;
				MainActivity.presentationList = null;
				MainActivity._legacybar.DropDownSelectedItemPosition = 2;
				MainActivity.SelectDropDownItem(2);

				Activity.RunOnUiThread(() =>
				{
					Toast.MakeText(ProPresenter.App._lastcontext, "Couldn't open design, it may be corrupt. Please try another design", ToastLength.Long).Show();
				});

				return;
			}

			// bDoInitialZoom is cleared after use, so later calls keep the user's zoom instead of
			// resetting it to 1.0.
			if (bDoInitialZoom)
			{
				fLastZoomFactor = 1.0f;
				bIsZoomed = false;
				DoZoom(false);
				bDoInitialZoom = false;
			}
			// On API 23 and later without camera permission, only a toast is shown. Otherwise the
			// camera dialog is posted, and a failure to open it shows an alert instead. bNewView
			// is cleared afterward in every case, so this offer happens once per new view.
			if (ProPresenter.App.bNewView && View != null)
			{
				if (Build.VERSION.SdkInt >= BuildVersionCodes.M && ProPresenter.App._lastcontext.CheckSelfPermission(Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
				{
					Activity.RunOnUiThread(() =>
					{
						Toast.MakeText(ProPresenter.App._lastcontext, "Permissions required for this action, please allow in App settings to continue", ToastLength.Long).Show();
					});
				}
				else
				{
					View.Post(() =>
							{
								try
								{
									ShowCameraDialog(true);
								}
								catch
								{
									ProPresenter.App.ShowAlertDialog("Unable to Start Camera/Gallery", "Please restart and try again.", false);
								}
							});
				}
			}
			ProPresenter.App.bNewView = false;
			// The replay is posted so it runs after the layer views exist. The loop starts at 1 to
			// skip the background at index 0. A layer is flipped when its Tag equals an entry in
			// _FlipList, and that entry becomes -1 so it cannot match again. For example, the list
			// {3, 5} flips the layers tagged 3 and 5, becomes {-1, -1}, and is then cleared.
			if (View != null && _FlipList != null && _FlipList.Count > 0)
			{
				View.Post(() =>
				{
					try
					{
						if (_FlipList != null && View != null)
						{
							View child = ((HVScrollView)View).GetChildAt(0);
							if (child != null && child.GetType() == typeof(LayerRelativeView))
							{
								for (int i = 1; i < ((LayerRelativeView)child).ChildCount; i++)
								{
									View child2 = ((LayerRelativeView)child).GetChildAt(i);

									if (child2 != null && child2.GetType() == typeof(LayerImageView) && ((LayerImageView)child2).dItem != null)
									{
										for (int ix = 0; ix < _FlipList.Count; ix++)
										{
											if (_FlipList[ix] == (int)child2.Tag)
											{
												FlipImageView((LayerImageView)child2);
												_FlipList[ix] = -1;
											}
										}
									}
								}
							}
							_FlipList.Clear();
						}
					}
					catch
					{
					}
				});
			}
		}

		/// <summary>
		/// Saves the design if it is unsaved and not a new project, then hides the tools, cancels
		/// pattern mode, closes the ad and tool popups, and unregisters the fragment. base.OnStop
		/// runs on both the normal path and the exception path.
		/// </summary>
		public override void OnStop()
		{
			try
			{
				string newName = string.Empty;
				if(Model.Title == "New Design")
				{
                    // Picks the first "New Design N" for N from 1 to 49 whose .plcd file does not
                    // exist in documentDir; if 1 and 2 exist, it picks "New Design 3". If all 49
                    // exist, newName ends as "New Design 49". For any other title, newName stays
                    // empty.
                    for (int i = 1; i < 50; i++)
                    {
						newName = "New Design " + string.Format("{0}", i);

						if (!File.Exists(System.IO.Path.Combine(App.documentDir, newName + ".plcd")))
						{
							break;
						}
                    }
                }

				if (!bDidSave && !App.bNewProject)
				{
					// The name chosen above is passed here, so designs not titled "New Design" are
					// saved with an empty string.
					SaveDesign(newName);
				}

				DismissToolsDialog();
				CancelPattern();

				if (adpop != null)
				{
					if (ad != null)
						ad.Destroy();

					adpop.Dismiss();
					adpop.Dispose();
					adpop = null;
				}

				if (pop != null)
				{
					pop.Dismiss();
					pop.Dispose();
					pop = null;
				}

				MainActivity.designView = null;
				MainActivity._legacybar.Title = "PRO Landscape Home";

				base.OnStop();
			}
			catch
			{
				base.OnStop();
			}
		}

		/// <summary>
		/// Releases everything the editor holds: popups, the library directory, every layer bitmap
		/// and the background bitmap, the popover, the views and the Model. App.bUseCamera is reset
		/// on both the normal path and the exception path before base.OnDestroy runs.
		/// </summary>
		public override void OnDestroy()
		{
			DismissToolsDialog();

			try
			{
				ProPresenter.App.bNewProject = false;

				if (adpop != null)
				{
					if (ad != null)
						ad.Destroy();

					adpop.Dismiss();
					adpop.Dispose();
					adpop = null;
				}

				if (pop != null)
				{
					pop.Dismiss();
					pop.Dispose();
					pop = null;
				}

				// The whole libraryDir tree is deleted recursively each time the fragment is
				// destroyed.
				if (Directory.Exists(ProPresenter.App.libraryDir))
					Directory.Delete(ProPresenter.App.libraryDir, true);

				if (View != null)
				{
					CancelPattern();

					View child = ((HVScrollView)View).GetChildAt(0);
					if (child != null && child.GetType() == typeof(LayerRelativeView))
					{
						if (((LayerRelativeView)child).ChildCount > 0)
						{
                            // Only children whose type is exactly LayerImageView are released in
                            // this loop, so the plain ImageView background at index 0 is left for
                            // the separate step below.
                            for (int i = 0; i < ((LayerRelativeView)child).ChildCount; i++)
                            {
                                View child2 = ((LayerRelativeView)child).GetChildAt(i);

                                if (child2 != null && child2.GetType() == typeof(LayerImageView))
                                {
                                    Bitmap img = ((LayerImageView)child2).GetDrawingCache(false);
                                    if (img != null && !img.IsRecycled)
                                    {
                                        img.Recycle();
                                        img.Dispose();
                                        img = null;
                                    }
                                    if (((LayerImageView)child2).Drawable != null)
                                    {
                                        ((LayerImageView)child2).Drawable.Dispose();
                                        ((LayerImageView)child2).DestroyDrawingCache();
                                    }
                                    ((LayerImageView)child2).SetImageBitmap(null);
                                    // Each layer view is disposed while it is still attached;
                                    // RemoveAllViews below detaches all children after the loop.
                                    child2.Dispose();
                                    child2 = null;
                                    System.GC.Collect(1);
                                    Java.Lang.JavaSystem.Gc();
                                }
                            }

                            // The background is matched by its exact ImageView type at index 0,
                            // and its cached and displayed bitmaps are released the same way as
                            // the layers'.
                            View imv = ((LayerRelativeView)child).GetChildAt(0);
                            if (imv != null && imv.GetType() == typeof(ImageView))
                            {
                                Bitmap img = ((ImageView)imv).GetDrawingCache(false);
                                if (img != null && !img.IsRecycled)
                                {
                                    img.Recycle();
                                    img.Dispose();
                                    img = null;
                                }
                                if (((ImageView)imv).Drawable != null)
                                {
                                    ((ImageView)imv).Drawable.Dispose();
                                    ((ImageView)imv).DestroyDrawingCache();
                                }
                                ((ImageView)imv).SetImageBitmap(null);
                                imv.Dispose();
                                imv = null;
                                System.GC.Collect(1);
                                Java.Lang.JavaSystem.Gc();
                            }
							
							((LayerRelativeView)child).RemoveAllViews();
						}
					}
				}

				// The popover is only disposed when its expandableistView is also set; otherwise
				// it is left as it is.
				if (popover != null && popover.expandableistView != null)
				{
					popover.expandableistView.DestroyDrawingCache();
					popover.expandableistView.Dispose();
					popover.expandableistView = null;

					popover.Dispose();
					popover = null;
				}

				if (View != null)
				{
					((ViewGroup)View).RemoveAllViews();
					View.DestroyDrawingCache();
				}

				// Clearing and nulling Model means a later OnStart or OnActivityCreated on this
				// instance takes the "couldn't open design" path.
				if (Model != null)
				{
					if (Model.Items != null)
						Model?.Items.Clear();
					Model.Items = null;
					Model.Files = null;
					Model = null;
				}
			}
			catch 
			{
				App.bUseCamera = false;
			}

			App.bUseCamera = false;
			base.OnDestroy();
		}

		/// <summary>
		/// Deselects and hides the handle on pause, so no selection frame is visible when the
		/// fragment returns until the user selects a layer again.
		/// </summary>
		public override void OnPause()
		{
			try
			{
				MainActivity.HideObjectIcon();

				selectedView = null;
				if (handleView != null)
				{
					handleView.Visibility = ViewStates.Gone;
					handleView.Enabled = false;
				}
			}
			catch { }

			base.OnPause();
		}

		/// <summary>
		/// StartAdMob is also called from OnStart, so a fresh start runs it twice, once in each
		/// method.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();
			ProPresenter.App.DisposeLoadingView();

			try
			{
				StartAdMob(View);
			}
			catch { }
		}

		/// <summary>
		/// Performs the same bitmap, popup, popover and Model teardown as OnDestroy, and also
		/// resets bCancelExit and bIsDirty and unregisters designView. The popups here are only
		/// closed when View is non-null, and the layer loop starts at index 1.
		/// </summary>
		public override void OnDestroyView()
		{
			try
			{
				ProPresenter.App.bDidPause = false;

				if (Directory.Exists(ProPresenter.App.libraryDir))
					Directory.Delete(ProPresenter.App.libraryDir, true);

				if (View != null)
				{
					if (adpop != null)
					{
						if (ad != null)
							ad.Destroy();

						adpop.Dismiss();
						adpop.Dispose();
						adpop = null;
					}

					if (pop != null)
					{
						pop.Dismiss();
						pop.Dispose();
						pop = null;
					}
					ProPresenter.App.bNewProject = false;

					CancelPattern();

					View child = ((HVScrollView)View).GetChildAt(0);
					if (child != null && child.GetType() == typeof(LayerRelativeView))
					{
						if (((LayerRelativeView)child).ChildCount > 0)
                        {
                            for (int i = 1; i < ((LayerRelativeView)child).ChildCount; i++)
                            {
                                View child2 = ((LayerRelativeView)child).GetChildAt(i);

                                if (child2 != null && child2.GetType() == typeof(LayerImageView))
                                {
                                    Bitmap img = ((LayerImageView)child2).GetDrawingCache(false);
                                    if (img != null && !img.IsRecycled)
                                    {
                                        img.Recycle();
                                        img.Dispose();
                                        img = null;
                                    }
                                    if (((LayerImageView)child2).Drawable != null)
                                    {
                                        ((LayerImageView)child2).Drawable.Dispose();
                                        ((LayerImageView)child2).DestroyDrawingCache();
                                    }
                                    ((LayerImageView)child2).SetImageBitmap(null);
                                    child2.Dispose();
                                    child2 = null;
                                    System.GC.Collect(1);
                                    Java.Lang.JavaSystem.Gc();
                                }
                            }

                            View imv = ((LayerRelativeView)child).GetChildAt(0);
                            if (imv != null && imv.GetType() == typeof(ImageView))
                            {
                                Bitmap img = ((ImageView)imv).GetDrawingCache(false);
                                if (img != null && !img.IsRecycled)
                                {
                                    img.Recycle();
                                    img.Dispose();
                                    img = null;
                                }
                                if (((ImageView)imv).Drawable != null)
                                {
                                    ((ImageView)imv).Drawable.Dispose();
                                    ((ImageView)imv).DestroyDrawingCache();
                                }
                                ((ImageView)imv).SetImageBitmap(null);
                                imv.Dispose();
                                imv = null;
                                System.GC.Collect(1);
                                Java.Lang.JavaSystem.Gc();
                            }
							
							((LayerRelativeView)child).RemoveAllViews();
						}
					}
				}

				if (popover != null && popover.expandableistView != null)
				{
					popover.expandableistView.DestroyDrawingCache();
					popover.expandableistView.Dispose();
					popover.expandableistView = null;

					popover.Dispose();
					popover = null;
				}

				if (View != null)
				{
					((ViewGroup)View).RemoveAllViews();
					View.DestroyDrawingCache();
				}

				MainActivity.designView = null;
				MainActivity._legacybar.Title = "PRO Landscape Home";
				bCancelExit = false;
				bIsDirty = false;

				if (Model != null)
				{
					if (Model.Items != null)
						Model?.Items.Clear();
					Model.Items = null;
					Model.Files = null;
					Model = null;
				}
			}
			catch 
			{
			}

            App.bUseCamera = false;
            base.OnDestroyView();
		}

		/// <summary>
		/// Forces a managed collection of this object's generation and of generation 1, then
		/// requests a Java collection. base.OnLowMemory runs whether or not these calls throw.
		/// </summary>
		public override void OnLowMemory()
		{
			try
			{
				System.GC.Collect(System.GC.GetGeneration(this), GCCollectionMode.Forced);
				System.GC.Collect(1);
				Java.Lang.JavaSystem.Gc();
			}
			catch
			{
				base.OnLowMemory();
				return;
			}

			base.OnLowMemory();
		}

		/// <summary>
		/// Repaints only the given rectangle of the fragment's root view.
		/// </summary>
		public void InvalidateParentView(Android.Graphics.Rect dirty)
		{
			View.Invalidate(dirty);
		}

		/// <summary>
		/// Does not close the popups: open ones are resized to 1 by 1 at 0,0 and keep showing. The
		/// seek bar is hidden and focus is cleared before its popup shrinks.
		/// </summary>
		public void DismissToolsDialog()
		{
			try
			{
				if (pop != null && pop.IsShowing && View != null)
				{
					pop.Update(0, 0, 1, 1, false);
				}

				if (seek != null && popseek != null && popseek.IsShowing && View != null)
				{
					seek.Visibility = ViewStates.Gone;
					seek.ClearFocus();
					popseek.ContentView.ClearFocus();
				}

				if (popseek != null && popseek.IsShowing && View != null)
				{
					popseek.Update(0, 0, 1, 1, false);
				}
			}
			catch { }
		}

		/// <summary>
		/// Opens the selected layer's tool dialog, but only when a layer is selected and pattern
		/// mode is off.
		/// </summary>
		public void ShowToolsDialog()
		{
			if (selectedView != null && !bPatternMode)
			{
				selectedView.ShowToolDialog();
			}
		}

		/// <summary>
		/// Each configuration change re-requests sensor landscape, then after 500 ms sets the zoom
		/// to 2.5 and reapplies it. In the non-portrait branch it also rebuilds the ad when both
		/// trial flags are set, and shows the landscape toast.
		/// </summary>
		public override void OnConfigurationChanged(Android.Content.Res.Configuration p0)
		{
			base.OnConfigurationChanged(p0);
			//prevent screen orientation change while in this view
			Activity.RequestedOrientation = ScreenOrientation.SensorLandscape;
			if (p0.Orientation == Android.Content.Res.Orientation.Portrait)
			{
				View.PostDelayed(() =>
				{
					bIsZoomed = true;
					fLastZoomFactor = 2.5F;
					DoZoom(true);
					View.Invalidate();
				}, 500);
			}
			else
			{
				View.PostDelayed(() =>
				{
					bIsZoomed = true;
					fLastZoomFactor = 2.5F;
					DoZoom(true);
					if (ProPresenter.App.bIsInTrial && ProPresenter.App.Settings.IsInTrial)
					{
						if (adpop != null)
						{
							if (ad != null)
								ad.Destroy();

							adpop.Dismiss();
							adpop.Dispose();
							adpop = null;
						}
						StartAdMob(View);
					}
					View.Invalidate();

					string text = "This app is best used in Landscape Orientation";
					Toast.MakeText(View.Context, text, ToastLength.Long).Show();
				}, 500);
			}
		}

		/// <summary>
		/// Mirrors a layer's current picture. It uses v when given, or selectedView when v is null
		/// and bUseSelected is true; otherwise it does nothing. bReset is passed straight to
		/// MirrorImage.
		/// </summary>
		public void FlipImageView(LayerImageView v, bool bReset = false, bool bUseSelected = false)
		{
			try
			{
				Bitmap fg = null;
				if (v != null)
					fg = v.GetDrawingCache(true).Copy(Android.Graphics.Bitmap.Config.Argb8888, true);
				else if (bUseSelected && selectedView != null)
					fg = selectedView.GetDrawingCache(true).Copy(Android.Graphics.Bitmap.Config.Argb8888, true);

				if (fg != null)
				{
					Bitmap bfg = GraphicsUtility.MirrorImage(fg, fg.Width, fg.Height, bReset);

					// The source copy is released only when MirrorImage returns a bitmap. If
					// mirroring yields null, the view keeps its old image.
					if (fg != null && bfg != null)
					{
						fg.Recycle();
						fg.Dispose();
						fg = null;

						if (bfg != null)
						{
							fg = bfg.Copy(Android.Graphics.Bitmap.Config.Argb4444, true);
							bfg.Recycle();
							bfg.Dispose();
							bfg = null;
						}
						if (fg != null)
						{
							if (v != null)
							{
								v.SetImageBitmap(null);
								v.SetImageBitmap(fg);
							}
							else if (bUseSelected && selectedView != null)
							{
								selectedView.SetImageBitmap(null);
								selectedView.SetImageBitmap(fg);
							}
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Returns a new RGB565 bitmap of the background. When bMakeBefore is false, every layer is
		/// drawn onto it; when true, only a border is drawn. It returns null if the view tree is
		/// not as expected, the copy is empty, or anything throws. The caller owns the result and
		/// must recycle it, as MakeBeforeObject does.
		/// </summary>
		public Bitmap BuildProjectImage(bool bMakeBefore = false)
		{
			try
			{
				View child = ((HVScrollView)View).GetChildAt(0);
				if (child != null && child.GetType() == typeof(LayerRelativeView))
				{
					// get only the background canvas
					if (((LayerRelativeView)child).ChildCount > 0)
					{
						View child2 = ((LayerRelativeView)child).GetChildAt(0);
						if (child2 != null && child2.GetType() == typeof(ImageView))
						{
							// The background cache is copied twice into RGB565. The second,
							// mutable copy becomes the canvas target, and the first is released.
							// RGB565 has no alpha channel, so the composite is opaque.
							Bitmap bit = ((ImageView)child2).GetDrawingCache(true).Copy(Android.Graphics.Bitmap.Config.Rgb565, true);

							if (bit != null && bit.Width > 0 && bit.Height > 0)
							{
								Bitmap bit2 = bit.Copy(Android.Graphics.Bitmap.Config.Rgb565, true);
								bit.Recycle();
								bit.Dispose();
								bit = null;

								if (bit2 != null && bit2.Width > 0 && bit2.Height > 0)
								{
									Canvas c = new Android.Graphics.Canvas(bit2);

									if (!bMakeBefore)
									{

										for (int i = 1; i < ((LayerRelativeView)child).ChildCount; i++)
										{

											View child3 = ((LayerRelativeView)child).GetChildAt(i);

											// The selection handle and any child that is not
											// exactly a LayerImageView are left out of the
											// composite.
											if (child3 != null && child3.GetType() == typeof(LayerImageView) && child3 != handleView)
											{
												Bitmap p2 = ((ImageView)child3).GetDrawingCache(true).Copy(Android.Graphics.Bitmap.Config.Argb4444, true);

												if (p2 != null)
												{
													// A layer is drawn mirrored when its Angle is -1 or
													// its Var1 is 1. If mirroring fails, a fresh copy of
													// its cache is used instead.
													if (((LayerImageView)child3).dItem.Angle == -1f || ((LayerImageView)child3).dItem.Var1 == 1f)
													{
														Bitmap fg = GraphicsUtility.MirrorImage(p2, p2.Width, p2.Height, false);

														if (fg != null && p2 != null)
														{
															p2.Recycle();
															p2.Dispose();
															p2 = null;

															if (fg != null)
															{
																p2 = fg.Copy(Android.Graphics.Bitmap.Config.Argb4444, true);
																fg.Recycle();
																fg.Dispose();
																fg = null;
															}
														}
														if (p2 == null)
															p2 = ((ImageView)child3).GetDrawingCache(true).Copy(Android.Graphics.Bitmap.Config.Argb4444, true);
													}

													int x = 0, y = 0;
													// Rotation applies only when Angle is strictly
													// between 0 and 360. The trimmed image is rotated,
													// and x and y are set from the last step that
													// succeeded, so the rotation offsets replace the
													// trim offsets.
													if (((LayerImageView)child3).dItem.Angle > 0 && ((LayerImageView)child3).dItem.Angle < 360)
													{
														Bitmap p3 = GraphicsUtility.TrimImage(p2, false);
														if (p3 != null && p2 != null)
														{
															// get the wid size to subtract
															x = p3.Width / 2 - p2.Width / 2;
															y = p3.Height / 2 - p2.Height / 2;
															p2.Recycle();
															p2.Dispose();
															p2 = null;

															p2 = p3.Copy(Android.Graphics.Bitmap.Config.Argb4444, true);
															p3.Recycle();
															p3.Dispose();
															p3 = null;
														}

														if (p2 == null)
															p2 = ((ImageView)child3).GetDrawingCache(true).Copy(Android.Graphics.Bitmap.Config.Argb4444, true);

														if (p2 != null)
														{
															Bitmap p4 = GraphicsUtility.RotateImage(p2, (int)((LayerImageView)child3).dItem.Angle, false, true);
															if (p4 != null && p2 != null)
															{
																// get the wid size to subtract
																x = p4.Width / 2 - p2.Width / 2;
																// x and y hold half the change in size. For example,
																// if RotateImage turns a 200 by 100 image into 100
																// by 200, then x = 50 - 100 = -50 and y = 100 - 50 =
																// 50.
																y = p4.Height / 2 - p2.Height / 2;
																p2.Recycle();
																p2.Dispose();
																p2 = null;

																if (p4 != null)
																{
																	p2 = p4.Copy(Android.Graphics.Bitmap.Config.Argb4444, true);
																	p4.Recycle();
																	p4.Dispose();
																	p4 = null;
																}
															}

															if (p2 == null)
																p2 = ((ImageView)child3).GetDrawingCache(true).Copy(Android.Graphics.Bitmap.Config.Argb4444, true);
														}
													}

													if (p2 == null)
														p2 = ((ImageView)child3).GetDrawingCache(true).Copy(Android.Graphics.Bitmap.Config.Argb4444, true);

													if (p2 != null)
													{
														// nViewXOffset is taken off the layer's X, matching
														// the offset MakeBeforeObject adds when placing
														// layers, and half of x and y is also subtracted.
														// With the -50 and 50 example, the image is drawn 25
														// pixels right and 25 pixels up from the layer's
														// position.
														c.DrawBitmap(p2, child3.GetX() - nViewXOffset - (x / 2), child3.GetY() - (y / 2), new Paint());
														p2.Recycle();
														p2.Dispose();
														p2 = null;
													}
												}
											}
										}
									}
									else
									{
										// Make before border image
										Paint borpaint = new Paint();
										borpaint.Color = Color.DarkGreen;
										borpaint.StrokeWidth = 20;

										c.DrawLine(0, 10, bit2.Width - 10, 10, borpaint);
										c.DrawLine(bit2.Width - 10, 10, bit2.Width - 10, bit2.Height - 10, borpaint);
										c.DrawLine(bit2.Width - 10, bit2.Height - 10, 10, bit2.Height - 10, borpaint);
										c.DrawLine(10, bit2.Height - 10, 10, 0, borpaint);
									}
									// The same bitmap the canvas drew on is returned, and it
									// carries either the composite or the border.
									return bit2;
								}
								return null;
							}
						}
					}
				}
				return null;
			}
			catch
			{
				return null;
			}
		}
	}
}
