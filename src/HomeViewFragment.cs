/*
 * Runs the home screen of an Android app. Four invisible buttons sit over the home layout in a
 * two-by-two grid and start a new project, open projects, share a project image, or open a locator
 * page for the device position. The lifecycle callbacks cache the container size in static fields,
 * build the buttons once that size is known, and remove and dispose them on stop and view
 * destruction; ids 1 to 4 tie each button to its container. On the first launch OnStart hands
 * FirstRun to a thread pool thread, which prepares storage folders, settles the trial and license
 * flags in App.Settings, then switches to the UI thread for tips and button building. Other
 * methods show an account dialog that writes each edited field straight to settings, fetch help
 * documents over FTP when they are missing or stale, and show list dialogs, all through one shared
 * dialog field.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Content.PM;
using Android.App;
using Android.Webkit;
using Xamarin.Essentials;
using Xamarin.Geolocation;
using Android.Dialog;
using Android.Provider;
using System.Net;
using Java.Interop;
using System.Security.Cryptography.X509Certificates;
using Rebex.Net;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using MonoCross.Utilities;
using MonoCross.Utilities.Serializer;
using ProPresenter;
using MonoCross.Droid;
using Environment = System.Environment;

namespace TelnoBex.Droid
{
	/// <summary>
	/// The button references and the cached container size are static, so every instance of this
	/// class shares them. The removal in OnStop and OnDestroyView is what lets a later instance
	/// build fresh buttons, because BuildButtons returns early while newproject is non-null.
	/// </summary>
	[Activity(Label = "HomeViewFragment",ResizeableActivity = false,ConfigurationChanges =  Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.UiMode | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.SmallestScreenSize)]
	public class HomeViewFragment : MonoCross.Droid.MXFragmentView<HomeInfo>
	{
		/// <summary>
		/// Root view inflated in OnCreateView. Every step that adds or removes buttons first checks
		/// that it is a RelativeLayout, because the buttons are placed inside it with absolute X
		/// and Y values.
		/// </summary>
		Android.Views.View _contentView;
		/// <summary>
		/// One slot for whichever dialog is open: account, locator or share list. Each opener
		/// dismisses the old dialog before replacing it, and the Exit rows and several buttons
		/// dismiss through this field.
		/// </summary>
		Dialog dialog;
		/// <summary>
		/// CheckRegistration sets this to zero; FirstRun reads it to choose App.bCanRun.
		/// </summary>
		public static int _retries;
		/// <summary>
		/// Holds the result of CheckRegistration in FirstRun. A value from 1 to 29 queues a silent
		/// reactivation.
		/// </summary>
		public static int _daysleft;

		/// <summary>
		/// Container width and height, cached the first time the layout reports non-zero sizes.
		/// Each lifecycle method fills them only while one is still zero, so the first measured
		/// size is kept across instances. cY stores the container's Y offset alongside them.
		/// </summary>
		static int cWidth = 0;
		static int cHeight = 0;
		static int cY = 0;
		/// <summary>
		/// The four overlay buttons. They get ids 1 to 4, in this order, when they are added to the
		/// container.
		/// </summary>
		static Android.Widget.Button newproject;
		static Android.Widget.Button projects;
		static Android.Widget.Button share;
		static Android.Widget.Button locate;

		/// <summary>
		/// Inflates the home layout without a parent. A view that has not been laid out yet reports
		/// zero size, so the capture below normally does nothing on this pass; OnViewCreated,
		/// OnStart and BuildTheButtons try again later. It also clears App.bNewProject so that an
		/// earlier new-project tap does not carry over.
		/// </summary>
		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			_contentView = inflater.Inflate(Resource.Layout.Home, null);
			App.bNewProject = false;

			if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
			{
				// Caches only when nothing is cached yet and the view has a real size, so zero
				// sizes are never stored here.
				if ((cHeight == 0 || cWidth == 0) && (_contentView.Height != 0 && _contentView.Width !=0))
				{
					cHeight = _contentView.Height;
					cWidth = _contentView.Width;
					cY = (int)_contentView.GetY();
				}
			}

			return _contentView;
		}

		/// <summary>
		/// Shows a long toast whenever the device is in portrait. It repeats the size capture, then
		/// offers to reopen the last design if the app was paused with one open.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();

            if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                Android.Widget.Toast.MakeText(App._lastcontext, "This app is designed for Landscape orientation only", ToastLength.Long).Show();
            }

            if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
			{
				if ((cHeight == 0 || cWidth == 0) && (_contentView.Height != 0 && _contentView.Width !=0))
				{
					cHeight = _contentView.Height;
					cWidth = _contentView.Width;
					cY = (int)_contentView.GetY();
				}
			}

			// The flag is cleared before the prompt is posted, so only the first resume after a
			// pause asks.
			if (App.bDidPause && App.sLastDesign != string.Empty)
			{
				App.bDidPause = false;

				// The prompt is posted one second later on the view's queue. With no view the
				// prompt is skipped, and the flag is already cleared.
				if (View != null)
					View.PostDelayed(() =>
					{
						Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(App._lastcontext);
						builder.SetPositiveButton("Yes", (sender, e) =>
						{
							// Records the current view size in App before switching screens. A
							// zero-size view leaves the earlier values in place.
							if (View != null && View.Width > 0 && View.Height > 0)
							{
								App.nAppViewWidth = View.Width;
								App.nAppViewHeight = View.Height;
							}

							// Resuming uses the same dropdown entry 2 as the new-project and
							// projects buttons; bResumeProject is the flag that sets this path
							// apart.
							App.bResumeProject = true;
							MainActivity._legacybar.DropDownSelectedItemPosition = 2;
							MainActivity.SelectDropDownItem(2);
						});
						builder.SetNegativeButton("No", (sender, e) =>
						{
						});
						builder.SetTitle("Resume Previous Project?");
						builder.SetMessage("' " + App.sLastDesign + " '");
						builder.Create().Show();
					}, 1000);

			}

			return;
		}

		/// <summary>
		/// Removes each of the four buttons from the container, disposes it and sets its static
		/// field to null, in the order newproject, projects, share, locate. It acts only when the
		/// container has more than one child, the same count BuildTheButtons uses to decide that
		/// buttons are missing. An exception in any step silently skips the rest and can leave
		/// later fields non-null.
		/// </summary>
		public void DeleteTheButtons()
		{
			if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
			{
				if (((ViewGroup)_contentView).ChildCount > 1)
				{
					try
					{
						// Both branches call RemoveView on the same button, so a button is removed
						// whether or not FindViewById finds it under its id.
						if (newproject != null && _contentView.FindViewById(1) == newproject)
							((ViewGroup)_contentView).RemoveView(newproject);
						else if (newproject != null)
							((ViewGroup)_contentView).RemoveView(newproject);
						if (newproject != null)
						{
							newproject.Dispose();
							newproject = null;
						}

						if (projects != null && _contentView.FindViewById(2) == projects)
							((ViewGroup)_contentView).RemoveView(projects);
						else if (projects != null)
							((ViewGroup)_contentView).RemoveView(projects);
						if (projects != null)
						{
							projects.Dispose();
							projects = null;
						}

						if (share != null && _contentView.FindViewById(3) == share)
							((ViewGroup)_contentView).RemoveView(share);
						else if (share != null)
							((ViewGroup)_contentView).RemoveView(share);
						if (share != null)
						{
							share.Dispose();
							share = null;
						}

						if (locate != null && _contentView.FindViewById(4) == locate)
							((ViewGroup)_contentView).RemoveView(locate);
						else if (locate != null)
							((ViewGroup)_contentView).RemoveView(locate);
						if (locate != null)
						{
							locate.Dispose();
							locate = null;
						}
					}
					catch
					{
						//whatever                    
					}
				}
			}

			return;
		}

		/// <summary>
		/// Returns at once when the buttons exist, unless bForce is set. Otherwise it captures the
		/// container size if still unknown and builds once both sizes are positive. With bForce it
		/// first deletes the existing buttons, because BuildButtons will not run while newproject
		/// is set.
		/// </summary>
		public void BuildTheButtons(bool bForce = false)
		{
			if (!bForce && newproject != null)
				return;

			if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
			{
				// Unlike the other captures, this one stores whatever size the view reports, even
				// zero. The positive-size check below is what stops a build against a layout that
				// has no size yet.
				if (cHeight == 0 || cWidth == 0)
				{
					cHeight = _contentView.Height;
					cWidth = _contentView.Width;
					cY = (int)_contentView.GetY();
				}
				// The focus request is posted 100 ms later on the container's queue.
				_contentView.PostDelayed(() => _contentView.RequestFocus(), 100);
			}

			if (cHeight > 0 && cWidth > 0)
			{
				if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
				{
					// A child count below two means none of the buttons are present; bForce
					// rebuilds anyway.
					if ((((ViewGroup)_contentView).ChildCount < 2) || bForce)
					{
						if (bForce && newproject != null)
							DeleteTheButtons();

						// The padding is half the action bar height; for example, a 96 pixel bar
						// gives pad 48.
						BuildButtons(cWidth, cHeight, MainActivity._legacybar.Height / 2);
					}

					_contentView.PostDelayed(() => _contentView.RequestFocus(), 100);
				}
			}

			return;
		}

		/// <summary>
		/// Places the four buttons over the container in a two-by-two grid, each (w/2 - pad) by
		/// (h/2 - pad), offset by pad/2 so neighbours are pad apart. For example, w = 1200, h =
		/// 800, pad = 40 gives 560 by 360 buttons at (20,20), (620,20), (20,420) and (620,420). It
		/// does nothing unless the container is a RelativeLayout, newproject is null and both sizes
		/// are non-zero. An exception partway through keeps the buttons already added.
		/// </summary>
		void BuildButtons(int w, int h, int pad)
		{
			App.bNewProject = false;

			try
			{
				if (_contentView == null || (_contentView != null && _contentView.GetType() != typeof(RelativeLayout)))
					return;

				if (newproject != null)
					return;

				if (w == 0 || h == 0)
					return;

				// Buttons are created with the container's context, so they belong to the current
				// layout.
				newproject = new Android.Widget.Button(_contentView.Context);
				// The transparent background lets whatever the layout draws underneath show
				// through. A tap tints the button with white at alpha 50 as feedback.
				newproject.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
				newproject.SetWidth((w / 2) - pad);
				newproject.SetHeight((h / 2) - pad);
				// w - w is zero, so the left column starts at pad / 2.
				newproject.SetX(w - w + pad / 2);
				newproject.SetY(pad / 2);

				newproject.Click += (object sender, EventArgs e) =>
				{
					try
					{
						newproject.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Argb(50, 255, 255, 255)));
						newproject.Invalidate();
						// Records the home view size in App before switching screens. This is
						// skipped if the view is gone or has no size.
						if (View != null && View.Width > 0 && View.Height > 0)
						{
							App.nAppViewWidth = View.Width;
							App.nAppViewHeight = View.Height;
						}

						// bNewProject tells this path apart from the projects button, which
						// selects the same dropdown entry 2 with the flag left false.
						App.bNewProject = true;
						MainActivity._legacybar.DropDownSelectedItemPosition = 2;
						MainActivity.SelectDropDownItem(2);
					}
					catch
					{
						//whatever
					}
				};

				// Id 1 is what the removal code compares against through FindViewById.
				newproject.Id = 1;
				((ViewGroup)_contentView).AddView(newproject);

				// Right-hand column: X starts at w/2 + pad/2, so the gap from the left button is
				// pad.
				projects = new Android.Widget.Button(_contentView.Context);
				projects.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
				projects.SetWidth((w / 2) - pad);
				projects.SetHeight((h / 2) - pad);
				projects.SetX((w / 2) + pad / 2);
				projects.SetY(pad / 2);

				projects.Click += (object sender, EventArgs e) =>
				{
					try
					{
						projects.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Argb(50, 255, 255, 255)));
						projects.Invalidate();

						// Same dropdown entry as new project. bNewProject stays false because
						// OnCreateView, OnStart and BuildButtons all reset it.
						MainActivity._legacybar.DropDownSelectedItemPosition = 2;
						MainActivity.SelectDropDownItem(2);
					}
					catch
					{
						//whatever
					}
				};

				projects.Id = 2;
				((ViewGroup)_contentView).AddView(projects);
				share = new Android.Widget.Button(_contentView.Context);
				share.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
				share.SetWidth((w / 2) - pad);
				share.SetHeight((h / 2) - pad);
				share.SetX(w - w + pad / 2);
				share.SetY((h / 2) + pad / 2);

				share.Click += (object sender, EventArgs e) =>
				{
					try
					{
						share.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Argb(50, 255, 255, 255)));
						share.Invalidate();

						// The share list is built on a later pass of the container's queue, after
						// the tint has been applied. PresentDesignListView catches its own errors,
						// so the tint is cleared after the dialog appears.
						_contentView .Post(() =>
						{
							try
							{
								//share stuff
								PresentDesignListView();

								share.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
								share.Invalidate();
							}
							catch
							{
								//whatever
							}
						});
					}
					catch
					{
						//whatever
					}
				};

				share.Id = 3;
				((ViewGroup)_contentView).AddView(share);
		
				// Bottom-right cell; its Y of h/2 + pad/2 mirrors the share button's row.
				locate = new Android.Widget.Button(_contentView.Context);
				locate.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
				locate.SetWidth((w / 2) - pad);
				locate.SetHeight((h / 2) - pad);
				locate.SetX((w / 2) + pad / 2);
				locate.SetY((h / 2) + pad / 2);

				locate.Click += (object sender, EventArgs e) =>
				{
					try
					{
						// Coarse location, fine location and, from API 33, nearby Wi-Fi devices
						// must all be granted. If any one is missing, an explanation dialog opens
						// and the handler returns without locating.
						if ((App._lastcontext.CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted) ||
							(App._lastcontext.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted) ||
							((int)Build.VERSION.SdkInt >= 33 && App._lastcontext.CheckSelfPermission(Android.Manifest.Permission.NearbyWifiDevices) != Android.Content.PM.Permission.Granted))
						{
							//no permissions or not all
							Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this.View.Context);
							alert.SetTitle("Permissions Needed");
							alert.SetMessage("CyroLix requires location permissions for this feature.\nWithout access to location, the contractor locator feature is disabled.");
							// MainActivity.GetLocationPermissions is awaited on the UI thread of
							// the activity held in App._lastcontext. After granting, the user has
							// to tap the button again.
							alert.SetPositiveButton("Request Permissions", (senderAlert, args) =>
							{
								//get the perms
								((Activity)App._lastcontext).RunOnUiThread(async () =>
								{
									//Permissions
									await MainActivity.GetLocationPermissions();
								});
							});

							alert.SetNegativeButton("Exit", (senderAlert, args) =>
							{
								//cancelled
							});

							Dialog perm = alert.Create();
							perm.Show();
							return;
						}

						// The tint is applied only after the permission check passes.
						locate.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Argb(50, 255, 255, 255)));
						locate.Invalidate();

						//we have perms let's do our thing
						var locator = new Geolocator(_contentView.Context)
						{
							DesiredAccuracy = 50
						};

						// DesiredAccuracy 50 is passed to the geolocation library. Availability
						// and the enabled state are both required; otherwise the else branch
						// reports that location services are off.
						if (locator != null && locator.IsGeolocationAvailable && locator.IsGeolocationEnabled)
						{
							// PositionError can fire besides the faulted task below, so both paths
							// show an alert and clear the tint.
							locator.PositionError += (sender2, e2) =>
							{
								App.ShowAlertDialog("CyroLix", "Location services not available or can't find your location.\ntry enabling GPS location services on the device or try again.", false);
								locate.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
								locate.Invalidate();
							};

							// The reachability check runs before the position request, so a device
							// without internet never starts one.
							if (!App.IsReachable("http://www.vendor.example", base.Activity))
							{
								//Alert no internet available....
								App.ShowAlertDialog("No Internet Access", "No Internet access on this device.\nPlease check the connection of your device to the Internet and try again.", false);
								locate.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
								locate.Invalidate();
								return;
							}

							// The loading view stays up until the continuation disposes it on
							// success or failure.
							App.ShowLoadingView("Finding location, please wait...", App._lastcontext);

							// The request uses a 15000 ms timeout. The continuation is scheduled
							// on the synchronization context captured here on the UI thread, so
							// the dialog and view work inside it run on the UI thread.
							locator.GetPositionAsync(15000)
								.ContinueWith(t =>
								{
									try
									{
										// A cancelled or faulted task shows an alert, clears the
										// tint and returns before t.Result is read.
										if (t.IsCanceled || t.IsFaulted)
										{
											App.DisposeLoadingView();
											App.ShowAlertDialog("CyroLix", "Location services not available or can't find your location.\ntry enabling GPS location services on the device or try again.\nA WiFi connection can also help the locator find your location.", false);
											locate.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
											locate.Invalidate();
											return;
										}

										// The position is written to the console before the
										// locator page is built.
										System.Console.WriteLine("Position Status: {0}", t.Result.Timestamp);
										System.Console.WriteLine("Position Latitude: {0}", t.Result.Latitude);
										System.Console.WriteLine("Position Longitude: {0}", t.Result.Longitude);

										//find contractor locator
										App.DisposeLoadingView();

										WebView mview = new Android.Webkit.WebView(_contentView.Context);

										// Latitude and longitude are formatted with string.Format
										// and placed in the query with a fixed distance of 100.
										var LocationLat = string.Format("{0}", t.Result.Latitude);
										var LocationLong = string.Format("{0}", t.Result.Longitude);

										string sUrl = "http://vendor.example/IMX/App_Locate/Trac.php?Lat=" + LocationLat + "&Long=" + LocationLong + "&Dist=100";

										mview.Settings.LoadWithOverviewMode = true;
										mview.Settings.UseWideViewPort = true;
										mview.Settings.LoadsImagesAutomatically = true;
										mview.Settings.DisplayZoomControls = true;
										mview.Settings.SetSupportZoom(true);

										mview.LoadUrl(sUrl);

										// Any earlier dialog in the shared field is dismissed
										// first, so only one is open.
										if (dialog != null)
											dialog.Dismiss();
										
										// The WebView holding the locator page becomes the
										// dialog's whole content.
										dialog = new Dialog(_contentView.Context, Resource.Style.DialogTheme);
										
										dialog.SetTitle("RalraDex Locator");
										dialog.RequestWindowFeature((int)Android.Views.WindowFeatures.LeftIcon);
										dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.LightGray));
										// 75 percent of the screen width and the full screen
										// height.
										dialog.Window.SetLayout((int)(Resources.DisplayMetrics.WidthPixels * .75), Resources.DisplayMetrics.HeightPixels);
										dialog.SetContentView(mview);
										dialog.SetFeatureDrawableResource(Android.Views.WindowFeatures.LeftIcon, Resource.Drawable.nav_ralradex);
										dialog.Window.SetGravity(GravityFlags.Top | GravityFlags.Center);
										dialog.SetCanceledOnTouchOutside(true);
										dialog.SetCancelable(true);

										locate.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
										locate.Invalidate();

										// The tint is cleared before the dialog is shown, so the
										// button looks normal again behind it.
										dialog.Show();
									}
									catch
									{
										//whatever
									}
								}, TaskScheduler.FromCurrentSynchronizationContext());
						}
						else
						{
							// Not Enabled to Turn on Location
							//Alert No Location Services
							App.ShowAlertDialog("CyroLix", "Location services not available\ntry enabling GPS location services on the device.", false);
							locate.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
							locate.Invalidate();
						}
					}
					catch
					{
						//whatever
					}
				};

				// Id 4 is what the removal code compares against through FindViewById.
				locate.Id = 4;
				((ViewGroup)_contentView).AddView(locate);
			}
			catch
			{
				//whatever
			}
		}

		/// <summary>
		/// Another try at caching the container size. It needs only a positive height, so a zero
		/// width can still be stored.
		/// </summary>
		public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			if ((cHeight == 0 || cWidth == 0) && (_contentView != null && _contentView.Height > 0))
			{
				cHeight = _contentView.Height;
				cWidth = _contentView.Width;
				cY = (int)_contentView.GetY();
			}
		}

		/// <summary>
		/// Registers this instance with MainActivity, refreshes the bar, and clears bNewProject and
		/// any loading view. It builds the buttons directly when a size is cached and none exist;
		/// otherwise it schedules a forced rebuild 100 ms later. After the first launch it only
		/// schedules a build when buttons are missing, then returns. On the first launch it resets
		/// the dropdown to entry 0, checks permissions, starts FirstRun on a thread pool thread and
		/// posts another build. Exceptions are swallowed.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();

			try
			{
				// MainActivity.homeView lets other code reach this fragment's public methods, such
				// as PresentHelpOptions and AccountDialog.
				MainActivity.homeView = this;
				MainActivity.SetHomeViewBar();

				App.bNewProject = false;
				App.DisposeLoadingView();

				if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
				{
					if (cHeight == 0 || cWidth == 0)
					{
						cHeight = _contentView.Height;
						cWidth = _contentView.Width;
						cY = (int)_contentView.GetY();
					}
				}

				// A child count below two means no buttons were added yet.
				if (cHeight > 0 && cWidth > 0)
				{
					if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
					{
						if (((ViewGroup)_contentView).ChildCount < 2)
						{
							BuildButtons(cWidth, cHeight, MainActivity._legacybar.Height / 2);
						}
					}
				}
				else if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
				{
					// Without a cached size the forced build waits 100 ms for the layout pass.
					// BuildTheButtons then captures the size itself.
					_contentView.PostDelayed(() => BuildTheButtons(true), 100);
				}

				// After the first launch the permission and FirstRun steps below are skipped.
				if (!App.bFirstRun)
				{
					if (newproject == null)
					{
						base.Activity.RunOnUiThread(() => BuildTheButtons(false));
					}
					return;
				}

				// Entry 0 of the dropdown is selected and the bar is redrawn.
				MainActivity._legacybar.DropDownSelectedItemPosition = 0;
				MainActivity._legacybar.Invalidate();

				// Runtime permissions do not exist below API 23, so the permission step is marked
				// done.
				if ((int)Build.VERSION.SdkInt < 23)
					App.bPermissionsRun = true;

				if (!App.bPermissionsRun && App._lastcontext != null)
				{
					// API 23 to 32 need read storage, write storage and camera; API 33 and up need
					// only the camera here.
					if ((int)Build.VERSION.SdkInt >= 23 && (int)Build.VERSION.SdkInt < 33) //33 is latest for Android 13
					{
						if ((App._lastcontext.CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted) ||
							(App._lastcontext.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted) ||
							App._lastcontext.CheckSelfPermission(Android.Manifest.Permission.Camera) != Permission.Granted)
						{
							((Activity)App._lastcontext).RunOnUiThread(async () =>
							{
								//Permissions
								await MainActivity.GetPermissionFirst();
							});
						}
					}

					// The else belongs only to this API 33 test. On API 23 to 32, bPermissionsRun
					// is therefore also set true here, even right after a storage request was
					// queued above.
					if ((int)Build.VERSION.SdkInt >= 33 && App._lastcontext.CheckSelfPermission(Android.Manifest.Permission.Camera) != Permission.Granted)
					{
						((Activity)App._lastcontext).RunOnUiThread(async () =>
						{
							//Permissions
							await MainActivity.GetPermissionFirst();
						});
					}
					else
					{
						App.bPermissionsRun = true;
					}
				}

				// FirstRun does file system work, so it runs on a thread pool thread and switches
				// its UI part back itself.
				if (App.bFirstRun)
				{
					ThreadPool.QueueUserWorkItem((object state) =>
					{
						try
						{
							FirstRun();
						}
						catch
						{
							//whatever
						}
					});
				}

				// Takes the latest measured size, overwriting the cache when the view reports
				// non-zero sizes. Then, when no buttons exist, it asks for a normal build 100 ms
				// later.
				if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout) && newproject == null)
				{
					if (_contentView.Height != 0 && _contentView.Width != 0)
					{
						cHeight = _contentView.Height;
						cWidth = _contentView.Width;
						cY = (int)_contentView.GetY();
					}

					_contentView.PostDelayed(() => BuildTheButtons(false), 100);
				}
			}
			catch
			{
				//whatever
			}
		}

		/// <summary>
		/// Removes and disposes the four buttons in the same steps as DeleteTheButtons, then calls
		/// the base method last. Because the button fields are static, clearing them here is what
		/// lets the next OnStart build fresh buttons for the current container.
		/// </summary>
		public override void OnStop()
		{
			try
			{
				// The whole removal is wrapped twice, so base.OnStop always runs even if the
				// removal throws.
				if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
				{
					if (((ViewGroup)_contentView).ChildCount > 1)
					{
						try
						{
							if (newproject != null && _contentView.FindViewById(1) == newproject)
								((ViewGroup)_contentView).RemoveView(newproject);
							else if (newproject != null)
								((ViewGroup)_contentView).RemoveView(newproject);
							if (newproject != null)
							{
								newproject.Dispose();
								newproject = null;
							}

							if (projects != null && _contentView.FindViewById(2) == projects)
								((ViewGroup)_contentView).RemoveView(projects);
							else if (projects != null)
								((ViewGroup)_contentView).RemoveView(projects);
							if (projects != null)
							{
								projects.Dispose();
								projects = null;
							}

							if (share != null && _contentView.FindViewById(3) == share)
								((ViewGroup)_contentView).RemoveView(share);
							else if (share != null)
								((ViewGroup)_contentView).RemoveView(share);
							if (share != null)
							{
								share.Dispose();
								share = null;
							}

							if (locate != null && _contentView.FindViewById(4) == locate)
								((ViewGroup)_contentView).RemoveView(locate);
							else if (locate != null)
								((ViewGroup)_contentView).RemoveView(locate);
							if (locate != null)
							{
								locate.Dispose();
								locate = null;
							}
						}
						catch
						{
							//whatever                    
						}
					}
				}
			}
			catch
			{
				//whatever
			}

			base.OnStop();
		}

		/// <summary>
		/// Repeats the removal before base.OnDestroyView. When OnStop has already cleared the
		/// fields, the null checks turn this into no work.
		/// </summary>
		public override void OnDestroyView()
		{
			if (_contentView != null && _contentView.GetType() == typeof(RelativeLayout))
			{
				if (((ViewGroup)_contentView).ChildCount > 1)
				{
					try
					{
						if (newproject != null && _contentView.FindViewById(1) == newproject)
							((ViewGroup)_contentView).RemoveView(newproject);
						else if (newproject != null)
							((ViewGroup)_contentView).RemoveView(newproject);
						if (newproject != null)
						{
							newproject.Dispose();
							newproject = null;
						}

						if (projects != null && _contentView.FindViewById(2) == projects)
							((ViewGroup)_contentView).RemoveView(projects);
						else if (projects != null)
							((ViewGroup)_contentView).RemoveView(projects);
						if (projects != null)
						{
							projects.Dispose();
							projects = null;
						}

						if (share != null && _contentView.FindViewById(3) == share)
							((ViewGroup)_contentView).RemoveView(share);
						else if (share != null)
							((ViewGroup)_contentView).RemoveView(share);
						if (share != null)
						{
							share.Dispose();
							share = null;
						}

						if (locate != null && _contentView.FindViewById(4) == locate)
							((ViewGroup)_contentView).RemoveView(locate);
						else if (locate != null)
							((ViewGroup)_contentView).RemoveView(locate);
						if (locate != null)
						{
							locate.Dispose();
							locate = null;
						}
					}
					catch
					{
						//whatever
					}
				}
			}

			base.OnDestroyView();
		}

		/// <summary>
		/// Builds the account dialog from App.Settings: a header with a device description and user
		/// id, buttons for support and files, editable account fields, and an Exit row. Each
		/// entry's Changed handler copies its value to App.Settings and calls Write at once, so
		/// edits are saved without a save step. The dialog is created on a later pass of the view's
		/// queue and kept in the shared field. Its dismiss handler re-checks the trial flag against
		/// the company field.
		/// </summary>
		public void AccountDialog()
        {
			if (dialog != null)
			{
				dialog.Dismiss();
			}

			// Settings are read first so that the entries start from the stored values.
			App.Settings.Read();

			var strSID = App.GetMACID(base.Activity, true);
			// Manufacturer, model and release, joined with commas; the email bodies below reuse
			// this text.
			var sDevice = Android.OS.Build.Manufacturer + ", " + Android.OS.Build.Model + ", " + Android.OS.Build.VERSION.Release;
			var sHelp = "Device = ";

			if (!string.IsNullOrEmpty(sDevice))
			{
				sHelp += sDevice;
			}

			// The user id line is added only when App.GetMACID returns a value.
			if (!string.IsNullOrEmpty(strSID))
			{
				sHelp += Environment.NewLine;
				sHelp = sHelp + "User ID = " + strSID ;
			}

			sHelp += Environment.NewLine;
			// The header text becomes the title of the first section, which has no elements.
			var user = new Section(sHelp);



			var account = new Section();

			var userName = new EntryElement("Name:", App.Settings.Name, 17);
			userName.Hint = "Name";

			var companyName = new EntryElement("Company/Institution:", App.Settings.Company, 17);
			companyName.Hint = "Company/Institution";

			var serialNumber = new EntryElement("RalraDex Serial Number:", App.Settings.SerialNumber, 17);
			serialNumber.Hint = "XXX-XXXXXXXX";

			var Address1 = new EntryElement("Address: ", App.Settings.Address1, 17);
			Address1.Hint = "Address";

			var Address2 = new EntryElement("Address: ", App.Settings.Address2, 17);
			Address2.Hint = "Address";

			var City = new EntryElement("City: ", App.Settings.City, 17);
			City.Hint = "City";

			var State = new EntryElement("State: ", App.Settings.State, 17);
			State.Hint = "State";

			var Zip = new EntryElement("Zip/Postal Code: ", App.Settings.Zip, 17);
			Zip.Hint = "Zip/Postal Code";

			var Phone = new EntryElement("Phone: ", App.Settings.Phone, 17);
			Phone.Hint = "Phone";

			var Salesperson = new EntryElement("Salesperson: ", App.Settings.Salesperson, 17);
			Salesperson.Hint = "Salesperson";

			// While the app is in trial, two typed codes are caught here instead of being saved as
			// the name. The first stores the current time as UserCode, but only when none is
			// stored yet, and clears the trial flag; FirstRun later parses that time. The second
			// empties a stored UserCode longer than four characters and sets the trial flag again.
			// Outside trial both codes are blanked, and the empty name is saved.
			userName.Changed += (object sender, EventArgs e) =>
			{
				if (userName.Value == "User365" && App.bIsInTrial)
				{
					//clear the value
					userName.Value = string.Empty;

					//special code to allow clearing of the '14 day trial period' limitation
					if (string.IsNullOrEmpty(App.Settings.UserCode) || App.Settings.UserCode == "")
					{
						App.Settings.UserCode = DateTime.Now.ToString();

						App.bIsInTrial = false;
						App.Settings.IsInTrial = false;
						App.Settings.Write();

						Android.Widget.Toast.MakeText(App._lastcontext, "Code Accepted", ToastLength.Long).Show();
					}
				}
				else if (userName.Value == "ClearUser365" && App.bIsInTrial)
				{
					//clear the value
					userName.Value = string.Empty;

					//special code to disallow clearing of the '14 day trial period' limitation
					if (!string.IsNullOrEmpty(App.Settings.UserCode) && App.Settings.UserCode.Length > 4)
					{
						App.Settings.UserCode = "";

						App.bIsInTrial = true;
						App.Settings.IsInTrial = true;
						App.Settings.Write();
						Android.Widget.Toast.MakeText(App._lastcontext, "Clear Code Accepted", ToastLength.Long).Show();
					}
				}
				else
				{
					//clear those two codes
					if (userName.Value == "ClearUser365" ||
						userName.Value == "User365")
					{
						userName.Value = string.Empty;
					}

					// Ordinary names are written to settings on every change, keystroke by
					// keystroke if the element raises Changed that often.
					App.Settings.Name = userName.Value;
					App.Settings.Write();
				}
			};
			// Same pattern for each remaining field: copy the value, then write settings at once.
			companyName.Changed += (object sender, EventArgs e) =>
			{
				App.Settings.Company = companyName.Value;
				App.Settings.Write();
			};
			serialNumber.Changed += (object sender, EventArgs e) =>
			{
				App.Settings.SerialNumber = serialNumber.Value;
				App.Settings.Write();
			};
			Address1.Changed += (object sender, EventArgs e) =>
			{
				App.Settings.Address1 = Address1.Value;
				App.Settings.Write();
			};
			Address2.Changed += (object sender, EventArgs e) =>
			{
				App.Settings.Address2 = Address2.Value;
				App.Settings.Write();
			};
			City.Changed += (object sender, EventArgs e) =>
			{
				App.Settings.City = City.Value;
				App.Settings.Write();
			};
			State.Changed += (object sender, EventArgs e) =>
			{
				App.Settings.State = State.Value;
				App.Settings.Write();
			};
			Zip.Changed += (object sender, EventArgs e) =>
			{
				App.Settings.Zip = Zip.Value;
				App.Settings.Write();
			};
			Phone.Changed += (object sender, EventArgs e) =>
			{
				App.Settings.Phone = Phone.Value;
				App.Settings.Write();
			};
			Salesperson.Changed += (object sender, EventArgs e) =>
			{
				App.Settings.Salesperson = Salesperson.Value;
				App.Settings.Write();
			};

			account.Add(userName);
			account.Add(companyName);
			account.Add(Address1);
			account.Add(City);
			account.Add(State);
			account.Add(Zip);

			var update = new Section();

			// Needs a name, then composes a registration email with name, company, serial number,
			// user id, device and version, ending with A0 while in trial or A1 otherwise.
			var register = new ButtonElement("Register For Support", (o, e) =>
			{
				if (string.IsNullOrEmpty(App.Settings.Name))
				{
					App.ShowAlertDialog("Incomplete User Information", "Please enter Name\nto complete regsitration request email.", false);
				}
				else
				{
					//do the thing
					var body = App.Settings.Name + Environment.NewLine + 
											App.Settings.Company + Environment.NewLine +
											App.Settings.SerialNumber + Environment.NewLine +
											"User ID = " + strSID + Environment.NewLine +
											"Device = " + sDevice + Environment.NewLine +
											"Version = 3.0";
					
					// The suffix follows App.bIsInTrial at the moment of the tap.
					if (App.bIsInTrial)
						body = body + " A0";
					else
						body = body + " A1";

					var message = new EmailMessage()
					{
						Subject = "CyroLix Registration Request",
						Body = body,
						To = new List<string> { "home-app@vendor.example" }
					};
					// ComposeAsync is not awaited, so the license check below runs straight away
					// without waiting for the email screen.
					Email.ComposeAsync(message);

					// If MainActivity.CheckEmergencyLicense(false) returns true, the trial flag is
					// cleared and saved.
					if (MainActivity.CheckEmergencyLicense(false))
					{
						App.bIsInTrial = false;
						App.Settings.IsInTrial = false;
						App.Settings.Write();
					}
				}
			});
			// Dismisses the account dialog, posts the loading view to the UI queue and runs
			// ActivateCompanion(false) on a thread pool thread. The finally block runs as soon as
			// the work is queued, not when activation ends.
			var exchange = new ButtonElement("Activate/Reactivate TelnoBex", (o, e) =>
			{
				try
				{
					dialog.Dismiss();
					View.Post(() =>
					{
						App.ShowLoadingView("Activating Companion, please wait...", App._lastcontext);
					});

					ThreadPool.QueueUserWorkItem((object state) =>
					{
						ActivateCompanion(false);
					});
				}
				finally
				{
					App.DisposeLoadingView();
				}
			});

			// DeactivateCompanion runs on the UI thread right after the dialog is dismissed.
			var deactivate = new ButtonElement("Deactivate TelnoBex", (o, e) =>
			{
				try
				{
					dialog.Dismiss();

					DeactivateCompanion();
				}
				finally
				{
					App.DisposeLoadingView();
				}
			});

			// Same body as the registration email, sent with a support subject. No license check
			// follows.
			var support = new ButtonElement("Email Technical Support", (o, e) =>
			{
				if (string.IsNullOrEmpty(App.Settings.Name))
				{
					App.ShowAlertDialog("Incomplete User Information", "Please enter Name\nto complete support request email.", false);
				}
				else
				{
					//do the thing
					var body = App.Settings.Name + Environment.NewLine +
											App.Settings.Company + Environment.NewLine +
											App.Settings.SerialNumber + Environment.NewLine +
											"User ID = " + strSID + Environment.NewLine +
											"Device = " + sDevice + Environment.NewLine +
											"Version = 3.0";
					
					if (App.bIsInTrial)
						body = body + " A0";
					else
						body = body + " A1";

					var message = new EmailMessage()
					{
						Subject = "CyroLix Technical Support Request",
						Body = body,
						To = new List<string> { "home-support@vendor.example" }
					};
					Email.ComposeAsync(message);
				}
			});

			//*** migrate from old img2plc or ralradex plc folder
			var migrate = new ButtonElement("Migrate Design Files", (o, e) =>
			{
				// Asks for confirmation, then dismisses the account dialog and calls
				// StartFolderBrowser after 500 ms. StartFolderBrowser waits another 500 ms before
				// starting the browser.
				var titleString = "Migrate CyroLix Design Files";
				var messageString = "Please select the 'CyroLix' folder,\nand select 'Use This Folder' to migrate old design files to the new location.\n\nContinue?";
				var builderMigrate = new Android.App.AlertDialog.Builder(App._lastcontext);
				if (builderMigrate != null)
				{
					builderMigrate.SetPositiveButton("Yes", (sender, e) =>
					{
						dialog.Dismiss();
						if (View != null)
						{
							View.PostDelayed(() =>
							{
								StartFolderBrowser();

							}, 500);
						}
					});
					builderMigrate.SetNegativeButton("No", (sender, e) =>
					{
						//nevermind
					});
					builderMigrate.SetTitle(titleString);
					builderMigrate.SetMessage(messageString);
					builderMigrate.Create().Show();
				}
			});

			//*** add for files in Favorites that are from some other directory
			var finder = new ButtonElement("Find Design Files", (o, e) =>
			{
				// Same flow as the migrate button, ending in StartFolderFinder, which is also
				// delayed twice by 500 ms.
				var titleString = "Find CyroLix Design Files";
				var messageString = "This feature selects folders to add Home design files from other folders on\nyour device to where the Home app can find them." + 
									"\nTo begin, browse for a folder containing Home design files,\nand select 'Use This Folder' to add design files to the app's location." +
									"\n\nContinue?";
				var builderMigrate = new Android.App.AlertDialog.Builder(App._lastcontext);
				if (builderMigrate != null)
				{
					builderMigrate.SetPositiveButton("Yes", (sender, e) =>
					{
						dialog.Dismiss();
						if (View != null)
						{
							View.PostDelayed(() =>
							{
								StartFolderFinder();

							}, 500);
						}
					});
					builderMigrate.SetNegativeButton("No", (sender, e) =>
					{
						//nevermind
					});
					builderMigrate.SetTitle(titleString);
					builderMigrate.SetMessage(messageString);
					builderMigrate.Create().Show();
				}
			});

			// Register and support are always listed. The migrate and find buttons are added only
			// by the API 30 block below.
			update.Add(register);
			update.Add(support);

#pragma warning disable CS0618 // Type or member is obsolete
            // From API 30 the finder is always offered. The migrate button appears only when the
            // App.sdcardFolderHome folder exists at the external storage root or, failing that,
            // under the public Documents folder. An exception while checking the folders leaves
            // both buttons out.
            if (!((int)Build.VERSION.SdkInt < 30))
            {
                try
                {
					var sdCardPath = Android.OS.Environment.ExternalStorageDirectory.ToString();
					var filePath = System.IO.Path.Combine(sdCardPath, App.sdcardFolderHome);
					if (!Directory.Exists(filePath))
                    {
						sdCardPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).Path;
						filePath = System.IO.Path.Combine(sdCardPath, App.sdcardFolderHome);
					}
					if (Directory.Exists(filePath))
					{
						update.Add(migrate);
					}
					update.Add(finder);
				}
                catch (System.Exception doh)
                {
					var sDoh = doh.Message;
				}
			}
#pragma warning restore CS0618 // Type or member is obsolete

			var exit = new Section("");
			StringElement exitElement = new StringElement("Exit", Resource.Layout.blank) { FontSize = 28, FontColor = Color.Blue, bCenter = true };

			exitElement.Click += (sender, e) =>
			{
				try
				{
					if (dialog != null)
					{
						dialog.Dismiss();
					}
				}
				catch
				{
					//whatever
				}
			};

			exit.Add(exitElement);

			// Section order in the list: header, buttons, account fields, Exit.
			var root = new RootElement("Registration")
			{
				user,
				update,
				account,
				exit
			};

			// DialogAdapter turns the element tree into rows of the ListView used as the dialog
			// content.
			var da = new DialogAdapter(_contentView.Context, root, null);

			ListView lv = new ListView(_contentView.Context)
			{
				Adapter = da
			};

			// The dialog is created on the view's queue, so until this runs the field still holds
			// the earlier dialog, already dismissed at the start.
			View.Post(() =>
			{
				dialog = new Dialog(_contentView.Context, Resource.Style.DialogTheme);

				dialog.SetTitle("CyroLix V3.0 Account Information");
				dialog.RequestWindowFeature((int)Android.Views.WindowFeatures.LeftIcon);
				dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.LightGray));
				dialog.Window.SetLayout((int)(Resources.DisplayMetrics.WidthPixels * .75), Resources.DisplayMetrics.HeightPixels);
				dialog.SetContentView(lv);
				dialog.SetFeatureDrawableResource(Android.Views.WindowFeatures.LeftIcon, Resource.Drawable.nav_ralradex);
				dialog.Window.SetGravity(GravityFlags.Top | GravityFlags.Center);
				dialog.SetCanceledOnTouchOutside(true);
				dialog.SetCancelable(true);

				// On dismissal the company field is compared with App.sMagicPassword. An exact
				// match clears the trial flag, and the same value with K appended sets it; any
				// other value leaves the flags alone.
				dialog.DismissEvent += (object sender, EventArgs e) =>
				{
					if (App.Settings.Company == App.sMagicPassword)
					{
						App.bIsInTrial = false;
						App.Settings.IsInTrial = false;
						App.Settings.Write();
					}
					if (App.Settings.Company == App.sMagicPassword + "K")
					{
						App.bIsInTrial = true;
						App.Settings.IsInTrial = true;
						App.Settings.Write();
					}
				};

				dialog.Show();
			});
		}

		/// <summary>
		/// Runs once, on a thread pool thread started by OnStart. Off the UI thread it clears
		/// bFirstRun, makes sure the app data folder exists, chooses App.documentDir and creates
		/// the thumbnail folder. Then, on the UI thread, it settles the trial and license flags,
		/// warns about low storage, builds the buttons, sets process-wide web request defaults and
		/// shows a migration or welcome tip. Each stage swallows its exceptions, and the purchase
		/// check at the end starts even if an earlier stage failed.
		/// </summary>
		public void FirstRun()
		{
			try
			{
				App.bFirstRun = false;

				if (App._lastcontext != null)
				{
					if (!Directory.Exists(App.appdataDir)) Directory.CreateDirectory(App.appdataDir);

					var state = Android.OS.Environment.ExternalStorageState;

					bool bCanWrite = false;

					// Write access is assumed below API 23 and from API 33 on; in between it
					// depends on the write storage permission.
					if ((int)Build.VERSION.SdkInt < 23)
					{
						bCanWrite = true;
					}
					else
					{
						if ((int)Build.VERSION.SdkInt < 33)
							bCanWrite = App._lastcontext.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted;
						else
							bCanWrite = true;
					}

					// Folders are set up only when external storage is mounted and writable as
					// decided above. Otherwise App.documentDir keeps whatever value it already
					// had.
					if (Android.OS.Environment.MediaMounted.Equals(state) && (App._lastcontext != null) && bCanWrite)
					{
#pragma warning disable CS0618 // Type or member is obsolete
						string sdCardPath = Android.OS.Environment.ExternalStorageDirectory.ToString();
#pragma warning restore CS0618 // Type or member is obsolete
						// Below API 30 documents live in App.sdcardFolderHome at the external
						// storage root.
						App.documentDir = System.IO.Path.Combine(sdCardPath, App.sdcardFolderHome);

						if (!((int)Build.VERSION.SdkInt < 30))
						{
							// From API 30 the app's own external files directory replaces the
							// shared folder as App.documentDir.
							sdCardPath = App._lastcontext.GetExternalFilesDir(string.Empty).Path;

							if (!Directory.Exists(sdCardPath)) Directory.CreateDirectory(sdCardPath);

							App.documentDir = sdCardPath;
						}



						//REFRESH THUMBFILES
						if (!string.IsNullOrEmpty(App.documentDir))
						{
							// The thumbnail folder is created here, and its path is stored again
							// below as App.thumbnailDir.
							var filePath = System.IO.Path.Combine(App.documentDir, App.thumbFolder);
							if (!Directory.Exists(filePath)) Directory.CreateDirectory(filePath);

							//Favorites
							App.favoritesFullPath = System.IO.Path.Combine(App.documentDir, "Favorites.plct");
							// The favorites file extension follows the trial flag: .plct in trial,
							// .plcs otherwise. The same choice is made again later, after the
							// flags are settled.
							if (!App.bIsInTrial)
							{
								App.favoritesFullPath = System.IO.Path.Combine(App.documentDir, "Favorites.plcs");
							}

							//THUMBERUBE
							App.thumbnailDir = System.IO.Path.Combine(App.documentDir, App.thumbFolder);

							// A plain file at the thumbnail path would block creating the folder,
							// so it is deleted first.
							if (File.Exists(App.thumbnailDir))
							{
								File.Delete(App.thumbnailDir);
							}

							try
							{
								if (!Directory.Exists(App.thumbnailDir)) Directory.CreateDirectory(App.thumbnailDir);
							}
							catch
							{
								//whatever...
							}
						}
					}

					App.bFirstRun = false;
					App.bCanRun = true;

					((Activity)App._lastcontext).RunOnUiThread(() =>
					{
						try
						{
							// Settings are read again on the UI thread, and LockBackground is
							// cleared and written before anything else.
							App.Settings.Read();
							App.Settings.LockBackground = false;
							App.Settings.Write();

							if (!string.IsNullOrEmpty(App.Settings.Company))
							{
								if (App.Settings.Company == App.sMagicPassword)
								{
									App.bIsInTrial = false;

									App.Settings.IsInTrial = false;

									App.Settings.Write();
								}
							}

							// CopyFavorites needs App.documentDir, set above; when storage was
							// unavailable and it is empty, the copy is skipped.
							CopyFavorites();

							//Registration stuff...
							_daysleft = CheckRegistration();

							//if within 30 days execute the activation again...
							if (_daysleft > 0 && _daysleft < 30)
							{
								// ActivateCompanion(true) runs on a thread pool thread when 1 to
								// 29 days remain, for example 12; a value of 0 or of 30 and above
								// skips it. The finally disposes the loading view as soon as the
								// work is queued.
								try
								{
									ThreadPool.QueueUserWorkItem((object state) =>
									{
										ActivateCompanion(true);
									});
								}
								finally
								{
									App.DisposeLoadingView();
								}
							}

							if (_retries < 1)
							{
								App.bCanRun = false;
							}
							else
								App.bCanRun = true;

							App.bCanRun = true;

							//check license activity
							if (MainActivity.CheckLicense())
							{
								// If MainActivity.CheckLicense returns true, the trial flag is
								// cleared and saved here; the checks that follow can still set it
								// again.
								App.bIsInTrial = false;

								App.Settings.IsInTrial = false;

								App.Settings.Write();
							}

							if (!string.IsNullOrEmpty(App.Settings.Company))
							{
								if (App.Settings.Company == App.sMagicPassword)
								{
									App.bIsInTrial = false;

									App.Settings.IsInTrial = false;

									App.Settings.Write();
								}
							}

							// UserCode holds the time saved when the in-trial name code was
							// accepted. While in trial, that parsed time decides the flag: within
							// 365 days the trial is cleared, after that it is set. For example, a
							// code saved 200 days ago clears the trial and one saved 400 days ago
							// sets it. A UserCode that DateTime.Parse rejects throws, and the rest
							// of this UI block is skipped.
							if (App.bIsInTrial)
							{
								if (!string.IsNullOrEmpty(App.Settings.UserCode) && App.Settings.UserCode.Length > 4)
								{
									//decode that date and see if it's a year then turn off if it was reset by clear code
									var dCreated = DateTime.Parse(App.Settings.UserCode);

									if (dCreated.AddDays(365) >= DateTime.Now)
									{
										App.bIsInTrial = false;

										App.Settings.IsInTrial = false;

										App.Settings.Write();
									}
									else if (dCreated.AddDays(365) < DateTime.Now)
									{
										App.bIsInTrial = true;

										App.Settings.IsInTrial = true;

										App.Settings.Write();
									}
								}
							}

							// Company equal to App.sMagicPassword plus K sets the trial flag. It
							// runs after every check that could clear it, so it wins.
							if (App.Settings.Company == App.sMagicPassword + "K")
							{
								App.bIsInTrial = true;

								App.Settings.IsInTrial = true;

								App.Settings.Write();
							}

							if (_daysleft > 0 && _daysleft < 21)
							{
								String message = "TelnoBex\n";
								message += string.Format("activation expires in {0} days.\n", _daysleft);
								message += "Select Activate from\n";
								message += "'the Account dialog'\n";
								message += "to reactivate account.";
							}

							if (!string.IsNullOrEmpty(App.documentDir))
							{
								if (Directory.Exists(App.documentDir))
								{
									// A value from MainActivity.GetFreeSpace below 1750000
									// triggers the storage warning, with the amount written out by
									// GetFreeSpaceString.
									if (MainActivity.GetFreeSpace(App.documentDir) < 1750000)
									{
										var sFreeSpace = MainActivity.GetFreeSpaceString(App.documentDir);
										var title = "Low on device storage space, may not be able to open or save designs";
										var message = "This device has only ";
										message += sFreeSpace;
										message += " free for saving designs.\n";
										message += "Please consider freeing space by deleting old projects or other unused data from your device.";

										App.ShowAlertDialog(title, message, false);
									}
								}
							}

							// Last chance to capture the container size before building. If the
							// view still has no size, BuildButtons receives zero and returns
							// without adding buttons.
							if (cHeight == 0 || cWidth == 0)
							{
								cHeight = _contentView.Height;
								cWidth = _contentView.Width;
								cY = (int)_contentView.GetY();
							}

							if (cHeight < 0 || cWidth < 0)
								Android.Widget.Toast.MakeText(App._lastcontext, "Buttons Not Built", ToastLength.Long).Show();

							// BuildButtons is called directly. If OnStart's posted build already
							// ran, newproject is set and this call returns without adding a second
							// set.
							BuildButtons(cWidth, cHeight, MainActivity._legacybar.Height / 2);

							// Process-wide settings for System.Net requests: a server certificate
							// is accepted only when no SSL policy errors are reported, no default
							// proxy is used, up to 100 connections per endpoint are allowed, and
							// Expect: 100-continue is not sent.
							ServicePointManager.ServerCertificateValidationCallback =
								delegate (object s, X509Certificate certificate,
										 System.Security.Cryptography.X509Certificates.X509Chain chain,
										 System.Net.Security.SslPolicyErrors sslPolicyErrors)
								{
									return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
								};
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.
							WebRequest.DefaultWebProxy = null;
#pragma warning restore CS8625 // Cannot convert null literal to non-nullable reference type.
							ServicePointManager.DefaultConnectionLimit = 100;
							ServicePointManager.Expect100Continue = false;

							if (App._lastcontext != null)
							{
								// The favorites path is worked out again now that the trial flag
								// is final. If the file exists, the media scanner is asked to
								// index it.
								App.favoritesFullPath = System.IO.Path.Combine(App.documentDir, "Favorites.plct");
								if (!App.bIsInTrial)
								{
									App.favoritesFullPath = System.IO.Path.Combine(App.documentDir, "Favorites.plcs");
								}
								if (File.Exists(App.favoritesFullPath))
								{
									var uri = Android.Net.Uri.FromFile(new Java.IO.File(App.favoritesFullPath));
									App._lastcontext.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, uri));
								}
							}

							App.Settings.Read();
							// From API 30 the tip depends on whether the
							// App.sdcardFolderContractor folder exists at the storage root or
							// under public Documents. If it does, the migration tip appears while
							// TipMigrate is on; if not, the welcome tip appears while TipWelcome
							// is on. Below API 30 only the welcome tip is considered.
							if (!((int)Build.VERSION.SdkInt < 30))
							{
								MainThread.BeginInvokeOnMainThread(() =>
								{
									string sdCardPath = Android.OS.Environment.ExternalStorageDirectory.ToString();
									string filePath = System.IO.Path.Combine(sdCardPath, App.sdcardFolderContractor);
									if (!Directory.Exists(filePath))
									{
										sdCardPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).Path;
										filePath = System.IO.Path.Combine(sdCardPath, App.sdcardFolderContractor);
									}
									if (Directory.Exists(filePath))
									{
										if (App.Settings.TipMigrate)
										{
											var titleString = "PRO Lanscape Home";
											var messageString = "This version of CyroLix and your version of Android" +
																"\nuse new folders to store Favorites and Design files.";
											messageString += Environment.NewLine;
											messageString += Environment.NewLine;
											messageString += "You can migrate your existing files to the new folders.";
											messageString += Environment.NewLine;
											messageString += "To migrate files to new folders, you'll need to select the";
											messageString += Environment.NewLine;
											messageString += "'CyroLix' folder from the File Browser and select";
											messageString += Environment.NewLine;
											messageString += "'Use This Folder'";
											messageString += Environment.NewLine;
											messageString += "Make sure you have browsed to the 'CyroLix' folder,";
											messageString += Environment.NewLine;
											messageString += "migration should pre-select the 'CyroLix' folder for you.";
											messageString += Environment.NewLine;
											messageString += "If you want to migrate files at a different time, you can choose";
											messageString += Environment.NewLine;
											messageString += "the 'Migrate Design Files' button from the Account Dialog.";

											var builderMigrate = new Android.App.AlertDialog.Builder(App._lastcontext);

											// The negative button starts the folder browser for
											// migration, the positive button turns the tip off for
											// good by writing TipMigrate, and the neutral button
											// just closes.
											builderMigrate.SetNegativeButton("Migrate Design Files", (sender, e) =>
											{
												//migrate
												StartFolderBrowser();
											});
											builderMigrate.SetPositiveButton("Turn Off Tip", (sender, e) =>
											{
												//dont show again
												App.Settings.TipMigrate = false;
												App.Settings.Write();
											});
											builderMigrate.SetNeutralButton("Cancel", (sender, e) =>
											{
												//nevermind
											});
											builderMigrate.SetTitle(titleString);
											builderMigrate.SetMessage(messageString);
											builderMigrate.SetCancelable(true);
											builderMigrate.Create().Show();
										}
									}
									else
									{
										if (App.Settings.TipWelcome)
										{
											var welcome = "Welcome To CyroLix";
											var message = "Thank you for downloading CyroLix.";
											message += Environment.NewLine;
											message += Environment.NewLine;
											message += "Please view the Help file (the ? Icon) for tips on getting started.";
											message += Environment.NewLine;
											message += Environment.NewLine;
											message += "The Home Screen has 4 parts:";
											message += Environment.NewLine;
											message += Environment.NewLine;
											message += "1. Tapping the red wellies creates a new project from a photo.";
											message += Environment.NewLine;
											message += "2. Tapping the seed packs opens an existing project.";
											message += Environment.NewLine;
											message += "3. Tapping the flower pots shares a project image.";
											message += Environment.NewLine;
											message += "4. Tapping the landscape plan finds a landscape professional.";

											App.ShowTipMessage(welcome, message, App._lastcontext);
										}
									}
								});
							}
							else
							{
								if (App.Settings.TipWelcome)
								{
									MainThread.BeginInvokeOnMainThread(() =>
									{
										var welcome = "Welcome To CyroLix";
										var message = "Thank you for downloading CyroLix.";
										message += Environment.NewLine;
										message += Environment.NewLine;
										message += "Please view the Help file (the ? Icon) for tips on getting started.";
										message += Environment.NewLine;
										message += Environment.NewLine;
										message += "The Home Screen has 4 parts:";
										message += Environment.NewLine;
										message += Environment.NewLine;
										message += "1. Tapping the red wellies creates a new project from a photo.";
										message += Environment.NewLine;
										message += "2. Tapping the seed packs opens an existing project.";
										message += Environment.NewLine;
										message += "3. Tapping the flower pots shares a project image.";
										message += Environment.NewLine;
										message += "4. Tapping the landscape plan finds a landscape professional.";

										App.ShowTipMessage(welcome, message, App._lastcontext);
									});
								}
							}
						}
						catch
						{
							//whatever
						}
					});
				}
			}
			catch
			{
				//whatever
			}

			//V3.1 check purchase status.
			Task.Run(() => MainActivity.CheckPurchases());
		}

		/// <summary>
		/// Copies the Favorites.plcf asset into App.regDir only when no file is there yet, so an
		/// existing copy is never overwritten. The asset's bytes go through the reader's base
		/// stream, and the new file is then passed to the media scanner. It runs only when a
		/// context and App.documentDir are present; errors are swallowed.
		/// </summary>
		void CopyFavorites()
        {
			if (App._lastcontext != null && !string.IsNullOrEmpty(App.documentDir))
			{
				try
				{
					if (!Directory.Exists(App.regDir)) Directory.CreateDirectory(App.regDir);

					//copy user dir registrations
					string sFile = "Favorites.plcf";

					string destinationPath = System.IO.Path.Combine(App.regDir, sFile);
					// The existence check makes the copy happen once per install location.
					if (!File.Exists(destinationPath))
					{
						
						// The StreamReader is used only for its BaseStream, so the bytes are
						// copied without text decoding.
						using (StreamReader sr = new StreamReader(App._lastcontext.Assets.Open(sFile)))
						{
							using (FileStream fs = System.IO.File.Create(destinationPath))
							{
								if (sr != null) sr.BaseStream.CopyTo(fs);
							}
						}

						//and add to android library
						if (System.IO.File.Exists(destinationPath))
						{
							Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(destinationPath));
							App._lastcontext.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, uri));
						}
					}
				}
				catch
				{
					//whatever
				}
			}
		}

		/// <summary>
		/// With a view, the browser starts 500 ms later on the view's queue; without one it starts
		/// at once.
		/// </summary>
		public void StartFolderBrowser()
        {
			if (View != null)
			{
				View.PostDelayed(() =>
				{
					MainActivity.StartBrowser();

				}, 500);
			}
			else
				MainActivity.StartBrowser();
		}

		/// <summary>
		/// Same delay rule as StartFolderBrowser, for the folder finder.
		/// </summary>
		public void StartFolderFinder()
        {
			if (View != null)
			{
				View.PostDelayed(() =>
				{
					MainActivity.StartFinder();

				}, 500);
			}
			else
				MainActivity.StartFinder();
		}

		/// <summary>
		/// Resets _retries to zero and reports zero days left; FirstRun stores that in _daysleft.
		/// </summary>
		int CheckRegistration()
		{
			_retries = 0;

			return 0;  
		}

		void ActivateCompanion(bool bSilent = false)
		{
		}

		void DeactivateCompanion()
		{
		}

		/// <summary>
		/// Extracts the text entries of an encrypted zip archive into destination and reports
		/// success. The password is set before reading, and the first entry must be encrypted, or
		/// the method returns false without extracting. Only entries whose lowercase name contains
		/// .txt after the first character and whose path stays inside destination are written, each
		/// replacing any existing file. Any exception returns false, and files already written stay
		/// on disk.
		/// </summary>
		bool UnZipPLCRFile(string zipFilename, string destination, string zipPassword)
        {
			try
			{
				// Entry names are decoded with the platform's default code page.
				ZipConstants.DefaultCodePage = System.Text.Encoding.Default.CodePage;

				using var archive = new ZipInputStream(File.OpenRead(zipFilename));
				if (archive == null)
					return false;

				if (!string.IsNullOrEmpty(zipPassword))
					archive.Password = zipPassword;

				var entry = archive.GetNextEntry();
				// An archive with no entries passes this check, skips the loop and returns true
				// with nothing extracted.
				if (entry != null && !entry.IsCrypted)
				{
					archive.Close();
					return false;
				}

				// Extract every entry in the PLCR file
				while (entry != null)
				{
					var fileName = System.IO.Path.GetFileName(entry.Name);

					if (!string.IsNullOrEmpty(fileName))
					{ 
						// IndexOf greater than zero means .txt appears after the first character,
						// so notes.txt qualifies and a bare .txt does not. The name test uses the
						// lowercase copy; the path check and the output path use the original
						// name.
						var lowName = entry.Name.ToLower();

						// only interested in
						if (lowName.IndexOf(".txt") > 0 && IsWithinFolder(destination, entry.Name))
						{
							var fileExtractionPath = System.IO.Path.Combine(destination, entry.Name);
							var extractedDirectory = System.IO.Path.GetDirectoryName(fileExtractionPath);
							// Missing folders are created through MXDevice.File.
							if (!Directory.Exists(extractedDirectory)) MXDevice.File.CreateDirectory(extractedDirectory);

							// unzip the actual file and store
							using var streamWriter = new FileStream(fileExtractionPath, FileMode.Create, FileAccess.ReadWrite);
							// The stream is opened with ReadWrite access, so CanRead is true and
							// the copy loop runs.
							if ((streamWriter != null) && streamWriter.CanRead)
							{
								var dataBuffer = new byte[4096];
								int bytesRead = 4096;

								// Read in 4KB chunks and write them out
								while (true)
								{
									// archive.Read returns bytes of the current entry only and
									// returns 0 at its end, which ends the loop before
									// GetNextEntry moves on.
									bytesRead = archive.Read(dataBuffer, 0, dataBuffer.Length);
									if (bytesRead > 0) streamWriter.Write(dataBuffer, 0, bytesRead);
									else break;
								}

								streamWriter.Close();
							}
						}
					}

					// goto next file in zip
					entry = archive.GetNextEntry();
				}
				archive.Close();
			}
			catch
			{
				//any error is false return...
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks that relativePath, resolved against folder, stays inside folder. An empty folder
		/// means the current directory.
		/// </summary>
		private static bool IsWithinFolder(string folder, string relativePath)
		{
			// Both paths are resolved to full form before comparing, so segments such as .. are
			// applied first.
			var baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			var targetFull = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseFull, relativePath));
			// The trailing separator and the ordinal StartsWith test give these results: with
			// folder /data/out, docs/a.txt resolves to /data/out/docs/a.txt and passes, ../a.txt
			// resolves to /data/a.txt and fails, and ../outside/a.txt fails because /data/outside/
			// does not start with /data/out/.
			if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				baseFull += System.IO.Path.DirectorySeparatorChar;
			return targetFull.StartsWith(baseFull, StringComparison.Ordinal);
		}

		/// <summary>
		/// Downloads one file from a fixed FTP host into DestinationPath and returns the result of
		/// GetFile cast to int. It returns 0 when the client does not connect, the remote file is
		/// missing, or an exception comes before GetFile finishes. The using block disposes the
		/// client on every path.
		/// </summary>
		int DownloadFromFTP(string DestinationPath, string SourceFilePath, string FileName)
		{
			// Variables
			Ftp client;

			// the values - ok in production environment - no #s in file names
			string strHost = "ftp.companion.vendor.example";
			string strUser = "YOUR_FTP_USER";
			string strPwd = "YOUR_FTP_PASSWORD";

			int result = 0;
			// The SourceFilePath argument is replaced by the root here, so the remote path is
			// always / plus FileName.
			SourceFilePath = "/";

			// For FileName x.dat this gives /x.dat on the server and DestinationPath/x.dat
			// locally.
			var fromPath = System.IO.Path.Combine(SourceFilePath, FileName);
			var toPath = System.IO.Path.Combine(DestinationPath, FileName);

			try
			{
				using (client = new Ftp())
				{
					try
					{
						//connect
						client.Connect(strHost);

						if (client.IsConnected)
						{
							//login
							client.Login(strUser, strPwd);

							//check for file
							if (client.FileExists(fromPath))
								result = (int)client.GetFile(fromPath, toPath);

							client.Disconnect();
						}
					}
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
					catch (FtpException ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
					{
						string sDoh = ex.Message;

						return result;
					}
				}
			}
#pragma warning disable CS0168 // The variable 'e' is declared but never used
			catch (Exception e)
#pragma warning restore CS0168 // The variable 'e' is declared but never used
			{
				string sDoh = e.Message;

				return result;
			}

			return result;
		}

		/// <summary>
		/// Deletes / plus SourceFilePath on the same host when the file exists. Connection and FTP
		/// errors are swallowed, so the caller gets no sign of failure.
		/// </summary>
		void DeleteFromFTP(string SourceFilePath)
		{
			// Variables
			Ftp client;

			// the values - ok in production environment - no #s in file names
			string strHost = "ftp.companion.vendor.example";
			string strUser = "YOUR_FTP_USER";
			string strPwd = "YOUR_FTP_PASSWORD";

			//source file
			var serverPath = "/";

			// Path.Combine with the root gives /name for a plain file name.
			var filepath = System.IO.Path.Combine(serverPath, SourceFilePath);

			try
			{
				using (client = new Ftp())
				{
					try
					{
						//connect
						client.Connect(strHost);

						if (client.IsConnected)
						{
							//login
							client.Login(strUser, strPwd);
							//check file exists
							if (client.FileExists(filepath))
							{
								//delete file on server
								client.DeleteFile(filepath);
							}

							client.Disconnect();
						}
					}
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
					catch (FtpException ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
					{
						string sDoh = ex.Message;
					}
				}
			}
#pragma warning disable CS0168 // The variable 'e' is declared but never used
			catch (Exception e)
#pragma warning restore CS0168 // The variable 'e' is declared but never used
			{
				string sDoh = e.Message;
			}
		}

		/// <summary>
		/// Returns the remote modification time of / plus SourceFilePath on the help host. When the
		/// file is missing, the client is not connected or an exception occurs, it returns
		/// default(DateTime), year 1. That value is earlier than any real file time, so
		/// ProcessHelpButton treats a failed lookup as not newer.
		/// </summary>
		DateTime CheckHelpFileDateFTP(string SourceFilePath)
        {
			// default(DateTime) is what the method returns whenever the date cannot be read.
			var dtResult = new System.DateTime();

			// Variables
			Ftp client;

			// the values - ok in production environment - no #s in file names
			string strHost = "images.vendor.example";
			string strUser = "YOUR_IMAGES_FTP_USER";
			string strPwd = "YOUR_IMAGES_FTP_PASSWORD";

			//source file
			var serverPath = "/";
			var filepath = System.IO.Path.Combine(serverPath, SourceFilePath);

			try
			{
				using (client = new Ftp())
				{
					try
					{
						//connect
						client.Connect(strHost);

						if (client.IsConnected)
						{
							//login
							client.Login(strUser, strPwd);

							//check for file
							if (client.FileExists(filepath))
							{
								//get the date
								dtResult = client.GetFileDateTime(filepath);
							}

							client.Disconnect();

							return dtResult;
						}
					}
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
					catch (FtpException ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
					{
						string sDoh = ex.Message;

						return dtResult;
					}
				}
			}
#pragma warning disable CS0168 // The variable 'e' is declared but never used
			catch (Exception e)
#pragma warning restore CS0168 // The variable 'e' is declared but never used
			{
				string sDoh = e.Message;

				return dtResult;
			}

			return dtResult;
		}

		/// <summary>
		/// Shows one of three help documents (1 main help, 2 climate zones, 3 about), offering a
		/// download first when one is needed, and returns nHelpChoice on every path. A download is
		/// offered when the chosen file is missing, when the main help file is under 500000 bytes,
		/// or when its remote copy is more than 360 minutes newer than the local write time.
		/// </summary>
		public int ProcessHelpButton(int nHelpChoice = 1, bool bShowChoice = true)
        {
			try
			{
				//1 = main help, 2 = contractor zones, 3 =contractor about
				bool bDownload = false;
				var sHelp = System.IO.Path.Combine(App.documentDir, App.helpFile);
				// Choices 2 and 3 switch to their own file and mark a download when it is missing.
				// Any other value keeps the main help file.
				if (nHelpChoice == 2)
				{
					sHelp = System.IO.Path.Combine(App.documentDir, App.helpFileContractorZones);
					if (!System.IO.File.Exists(sHelp))
						bDownload = true;
				}
				if (nHelpChoice == 3)
				{
					sHelp = System.IO.Path.Combine(App.documentDir, App.helpFileContractorAbout);
					if (!System.IO.File.Exists(sHelp))
						bDownload = true;
				}

				//now check for updates
				var testHelp = System.IO.Path.Combine(App.documentDir, App.helpFile);

				// The staleness check runs only when the main help file exists locally and the
				// reachability test passes. Without a connection, an existing file is shown as it
				// is.
				if (System.IO.File.Exists(testHelp) && App.IsReachable("www.ntp.org", Activity))
				{
					//get some locals
					var fileLocal = new System.IO.FileInfo(testHelp);
					// A main help file under 500000 bytes is treated as incomplete and marked for
					// download.
					if (fileLocal.Length < 500000)
					{
						bDownload = true;
					}
					else
					{
						try
						{
							//get the date and time of the file
							var dtLocal = fileLocal.LastWriteTime;
							//2017/3/6/ update to check file date from remote server
							var sPath = "Help/" + App.helpFile;
							var dtRemote = CheckHelpFileDateFTP(sPath);

							// Adds 360 minutes to the local write time. For a file written at
							// 10:00, a remote time of 15:00 keeps the local copy and 16:30
							// triggers a download. Any exception in this block also marks a
							// download.
							var dlEarly = new DateTime(dtLocal.Ticks + TimeSpan.TicksPerMinute * 360);

							if (dtRemote > dlEarly)
							{
								bDownload = true;
							}
						}
						catch
						{
							bDownload = true;
							//whatever
						}
					}
				}

				//and if no file 
				if (!System.IO.File.Exists(sHelp))
				{
					//needs downloading
					bDownload = true;
				}

				// When nothing needs downloading, the document is shown at once with no prompt.
				if (!bDownload)
				{
					MainActivity.ShowHelpFile(nHelpChoice);
					return nHelpChoice;
				}

				// Yes shows a loading view, waits 1000 ms, then downloads all help files on a
				// thread pool thread and shows the chosen document on the UI thread whether or not
				// the download worked. Cancel shows the existing document.
				var builder = new Android.App.AlertDialog.Builder(View.Context);
				builder.SetPositiveButton( "Yes", (sender, e) =>
				{
					Activity.RunOnUiThread(() =>
					{
						App.ShowLoadingView("Downloading help files\nPlease wait...", View.Context);
					});

					View.PostDelayed(() =>
					{
						var helpPath = System.IO.Path.Combine(App.documentDir, App.helpFile);
						ThreadPool.QueueUserWorkItem((object state) =>
						{
							bool bDownloaded = DownloadHelpFile(helpPath, true);

							((Activity)App._lastcontext).RunOnUiThread(() =>
							{
								if (bDownloaded)
									Android.Widget.Toast.MakeText(App._lastcontext, "New Help Documents Downloaded", ToastLength.Long).Show();

								MainActivity.ShowHelpFile(nHelpChoice);
							});
						});
					}, 1000);
				});
				builder.SetNegativeButton("Cancel", (sender, e) =>
				{
					MainActivity.ShowHelpFile(nHelpChoice);
				});
				var title = "Press OK To Download The Current Help Documents";
				var message = "Depending on your wireless speed\ndownloading the new help document\nmay take several minutes.";
				builder.SetTitle(title);
				builder.SetMessage(message);
				builder.SetCancelable(true);
				builder.Create().Show();

				return nHelpChoice;
			}
			catch
			{
				//this shouldn't happen but if it does show some bit of Help...
				return nHelpChoice;
			}
		}

		/// <summary>
		/// Returns true without using the network when sHelp exists and bForceDownload is false.
		/// Otherwise it fetches the main, climate zone and about files from the help host into
		/// App.documentDir, whichever file sHelp names. It succeeds only if every transfer count is
		/// non-zero, since the minimum of the three is kept: counts 600000, 0 and 20000 give 0 and
		/// a failure alert. The loading view is disposed on every exit.
		/// </summary>
		bool DownloadHelpFile(string sHelp, bool bForceDownload = false)
        {
			// A forced call always downloads, even when the file already exists.
			if (!System.IO.File.Exists(sHelp) || bForceDownload)
			{

				try
				{
					int nResult = 0;

					if (App.IsReachable("www.ntp.org", base.Activity))
					{
						//get from ftp
						var sourcePath = "/Help/" + App.helpFile;
						// Every remote path is /Help/ followed by the local file name.
						nResult = DownloadHelpFromFTP(App.documentDir, sourcePath, App.helpFile);

						sourcePath = "/Help/" + App.helpFileContractorZones;
						// Math.Min makes one failed transfer (0) decide the result, whatever the
						// others return.
						nResult = Math.Min(nResult, DownloadHelpFromFTP(App.documentDir, sourcePath, App.helpFileContractorZones));

						sourcePath = "/Help/" + App.helpFileContractorAbout;
						nResult = Math.Min(nResult, DownloadHelpFromFTP(App.documentDir, sourcePath, App.helpFileContractorAbout));

						var addHelp = System.IO.Path.Combine(App.documentDir, App.helpFile);
						if (System.IO.File.Exists(addHelp))
						{
							Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(addHelp));
							App._lastcontext.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, uri));
						}

						addHelp = System.IO.Path.Combine(App.documentDir, App.helpFileContractorZones);
						if (System.IO.File.Exists(addHelp))
						{
							Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(addHelp));
							App._lastcontext.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, uri));
						}

						addHelp = System.IO.Path.Combine(App.documentDir, App.helpFileContractorAbout);
						if (System.IO.File.Exists(addHelp))
						{
							Android.Net.Uri uri = Android.Net.Uri.FromFile(new Java.IO.File(addHelp));
							App._lastcontext.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, uri));
						}
					}
					else
					{
						//Alert no internet available....
						App.DisposeLoadingView();
						App.ShowAlertDialog("No Internet Access or Server Unavailable", "No Internet access on this device or can't connect to the server.\nPlease check the connection of your device to the Internet and try again.", false);

						View.Post(() =>
						{
							App.DisposeLoadingView();
						});
						return false;
					}

					// Files that did arrive have already been passed to the media scanner above,
					// even when this failure branch runs.
					if (nResult == 0)
					{
						App.DisposeLoadingView();
						App.ShowAlertDialog("Unable to Access All Help Files", "Not all help files accessable\nPlease try again later.", false);

						View.Post(() =>
						{
							App.DisposeLoadingView();
						});
						return false;
					}

					App.DisposeLoadingView();
				}
				finally
				{
					App.DisposeLoadingView();
				}


				App.DisposeLoadingView();
			}
			return true;
		}


		/// <summary>
		/// Same transfer as DownloadFromFTP, but against the help host and with SourceFilePath used
		/// unchanged, so callers pass full remote paths such as /Help/ plus the file name.
		/// </summary>
		int DownloadHelpFromFTP(string DestinationPath, string SourceFilePath, string FileName)
		{
			// Variables
			Ftp client;

			// the values - ok in production environment - no #s in file names
			string strHost = "images.vendor.example";
			string strUser = "YOUR_IMAGES_FTP_USER";
			string strPwd = "YOUR_IMAGES_FTP_PASSWORD";

			int result = 0;

			// No root is added here, unlike DownloadFromFTP.
			var fromPath = SourceFilePath;
			var toPath = System.IO.Path.Combine(DestinationPath, FileName);

			try
			{
				using (client = new Ftp())
				{
					try
					{
						//connect
						client.Connect(strHost);

						if (client.IsConnected)
						{
							//login
							client.Login(strUser, strPwd);

							//check for file
							if (client.FileExists(fromPath))
								result = (int)client.GetFile(fromPath, toPath);

							client.Disconnect();
						}
					}
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
					catch (FtpException ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
					{
						string sDoh = ex.Message;

						return result;
					}
				}
			}
#pragma warning disable CS0168 // The variable 'e' is declared but never used
			catch (Exception e)
#pragma warning restore CS0168 // The variable 'e' is declared but never used
			{
				string sDoh = e.Message;

				return result;
			}

			return result;
		}

		/// <summary>
		/// Makes sure the home buttons exist, then posts a list dialog on the view's queue offering
		/// the three help documents and Cancel.
		/// </summary>
		public void PresentHelpOptions()
		{
			//make sure buttons created
			if (newproject == null)
				this.BuildTheButtons();

			View.Post(() =>
			{
				Dialog edialog = new Dialog(View.Context, Android.Resource.Style.Theme);
				Android.Widget.ListView list = new Android.Widget.ListView(View.Context);
				string[] items = { "Help",
								"Climate Zone Maps",
								"About RalraDex",
								"Cancel" };

				// Item positions 0, 1 and 2 map to help choices 1, 2 and 3; position 3 only closes
				// the dialog.
				var adapter = new Android.Widget.ArrayAdapter<string>(View.Context, Android.Resource.Layout.SimpleListItem1, Android.Resource.Id.Text1, items);

				list.Adapter = adapter;

				// The dialog is dismissed after ProcessHelpButton has shown its prompt or
				// document, so the list closes behind it.
				list.ItemClick += (object sender, Android.Widget.AdapterView.ItemClickEventArgs e) =>
				{
					switch (e.Position)
					{
						case 0:
							{
								ProcessHelpButton(1, true);

								if (edialog != null && edialog.IsShowing)
									edialog.Dismiss();
								break;
							}

						case 1:
							{
								ProcessHelpButton(2, true);

								if (edialog != null && edialog.IsShowing)
									edialog.Dismiss();

								break;
							}

						case 2:
							{
								ProcessHelpButton(3, true);

								if (edialog != null && edialog.IsShowing)
									edialog.Dismiss();

								break;
							}

						case 3:
							{
								if (edialog != null && edialog.IsShowing)
									edialog.Dismiss();
								break;
							}
					}
				};

				edialog.SetTitle("Choose Help");
				edialog.RequestWindowFeature((int)WindowFeatures.LeftIcon);
				edialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

				// Full screen height and a third of the width. The width grows to half when the
				// display is taller than 720 pixels with density above 2, or is 720 pixels or less
				// with density 2 or more. For example, 1080 pixels at density 2.625 gets half the
				// width, while 1200 at density 2.0 keeps a third.
				var nHeight = Resources.DisplayMetrics.HeightPixels;
				var nWidth = Resources.DisplayMetrics.WidthPixels / 3;
				if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) ||
						(Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
					nWidth = Resources.DisplayMetrics.WidthPixels / 2;

				edialog.Window.SetLayout(nWidth, nHeight);
				list.SetBackgroundColor(Android.Graphics.Color.Argb(235, 200, 200, 200));
				edialog.SetContentView(list);
				edialog.SetFeatureDrawableResource(Android.Views.WindowFeatures.LeftIcon, Resource.Drawable.icon);
				edialog.Window.SetGravity(GravityFlags.Top | GravityFlags.Right);
				edialog.SetCanceledOnTouchOutside(true);
				edialog.SetCancelable(true);

				edialog.Show();
			});
		}

		/// <summary>
		/// Lists each .plcd design in App.documentDir with its thumbnail and offers the chosen
		/// thumbnail for sharing as a JPEG. Rows use the thumbnail scaled to fit a 400 pixel box,
		/// or 200 on displays under 1000 pixels high, and fall back to a built-in image when no
		/// thumbnail loads. The list opens in the shared dialog field; with no designs, a single
		/// placeholder row appears instead.
		/// </summary>
		void PresentDesignListView()
		{
			try
			{

				// The resume state is cleared first, so after this list opens OnResume does not
				// offer to reopen the last design.
				App.bDidPause = false;
				App.sLastDesign = string.Empty;

				if (dialog != null)
					dialog.Dismiss();

				//open plc enumerate plcr from inscribed folders...
				var title = string.Empty;
				var projectImages = new Section("Select Project Image To Share");

				//walk the folders
				var account = new Section();
				// Only the top level of App.documentDir is listed, and the .plcd test below
				// ignores case.
				var filesx = MonoCross.Utilities.MXDevice.File.GetFileNames(App.documentDir);
				foreach (string sdf in filesx.Where(i => !i.EndsWith("Favorites.plcf")))
				{
					if (sdf.ToLower().EndsWith(".plcd"))
					{
						// Name derivation: /docs/Back Yard.plcd becomes Back Yard.jpg, is looked
						// up in App.thumbnailDir as back yard.jpg, and is shown with the title
						// Back Yard.
						var jpgName = sdf.Remove(sdf.LastIndexOf('.'));
						jpgName = jpgName + ".jpg";

						var dName = System.IO.Path.GetFileName(jpgName);

						var tempName = dName;

						tempName = tempName.ToLower();

						var sThumb = System.IO.Path.Combine(App.thumbnailDir, tempName);

						dName = dName.Remove(dName.LastIndexOf(".jpg"));

						Android.Graphics.Bitmap droidImage = null;
						Android.Graphics.Bitmap thumbnailImage = null;

						if (System.IO.File.Exists(sThumb))
						{
							//load the jpg
							Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
							options.InPurgeable = true;
							options.InSampleSize = 1;
							options.InDither = false;
							options.InPreferredConfig = Android.Graphics.Bitmap.Config.Rgb565;
							options.InScaled = true;
							options.InMutable = true;
							options.InInputShareable = true;

							thumbnailImage = Android.Graphics.BitmapFactory.DecodeFile(sThumb, options);
							options.Dispose();
							// 400 is the box size by default, and 1280 stands in for the display
							// height when there is no context.
							int nSize = 400;
							int nDisplayHeight = 1280;
							if (App._lastcontext != null)
								nDisplayHeight = App._lastcontext.Resources.DisplayMetrics.HeightPixels;
							if (nDisplayHeight < 1000) nSize = 200;
							if (thumbnailImage != null && thumbnailImage.Width > 0 && thumbnailImage.Height > 0 && thumbnailImage.Width != nSize)
							{
								// Fits the image into an nSize square with one scale: 800 by 600
								// with nSize 400 gives min(0.5, 0.667) = 0.5 and a 400 by 300
								// bitmap. The outer test skips images already nSize wide, so 400
								// by 900 stays unscaled. The original bitmap is recycled only when
								// a new one was made.
								float scale = Math.Min(((float)nSize / thumbnailImage.Width), ((float)nSize / thumbnailImage.Height));
								int width = (int)(Math.Round(scale * thumbnailImage.Width));
								int height = (int)(Math.Round(scale * thumbnailImage.Height));
								if (thumbnailImage.Width != width || thumbnailImage.Height != height)
								{
									droidImage = Android.Graphics.Bitmap.CreateScaledBitmap(thumbnailImage, width, height, false);
									thumbnailImage.Recycle();
									thumbnailImage.Dispose();
									thumbnailImage = null;
								}
								else droidImage = thumbnailImage;

								GC.Collect(1);
								Java.Lang.JavaSystem.Gc();
							}
							else droidImage = thumbnailImage;
						}

						// A design without a readable thumbnail still gets a row, using the
						// landpanel drawable.
						if (droidImage == null && App._lastcontext != null)
						{
							droidImage = BitmapFactory.DecodeResource(App._lastcontext.Resources, Resource.Drawable.landpanel);
						}

						if (droidImage != null)
						{
							var element = new ImageStringElement(droidImage, null)
							{
								FontSizeLarge = 18,
								FontSizeSmall = 14,
								TextTop = dName
							};

							// The bottom text shows the thumbnail's last write time; if reading it
							// fails, the bottom text stays empty.
							try
							{
								var thumbInfo = new System.IO.FileInfo(sThumb);
								if (thumbInfo.FullName.Length > 1)
								{
									element.TextBottom = "Last Modified: " + thumbInfo.LastWriteTime.ToString();
								}
							}
							catch
							{
								//whatever
							}

							// A tap decodes the thumbnail again and writes it as a quality-60
							// JPEG, named after the lowercase title, into a Designs folder under
							// public DCIM, or under public Documents from API 30. It then opens
							// the share sheet for that file. If the thumbnail cannot be decoded, a
							// toast asks the user to save the design first.
							element.Click += (object sender, EventArgs e) =>
							{
								try
								{
									if (dialog != null)
										dialog.Dismiss();

									//pop the jpg file and send as share...
									Android.Graphics.Bitmap monoImage = null;
									Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
									options.InPurgeable = true;
									options.InSampleSize = 1;
									options.InDither = false;
									options.InPreferredConfig = Android.Graphics.Bitmap.Config.Rgb565;
									options.InScaled = true;
									options.InMutable = true;
									options.InInputShareable = true;

									monoImage = Android.Graphics.BitmapFactory.DecodeFile(sThumb, options);
									options.Dispose();

									if (monoImage != null)
									{
										// Both folder choices are public external storage, so the
										// shared file sits outside the app's own directories.
										Java.IO.File dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim), "Designs");

										if (!((int)Build.VERSION.SdkInt < 30))
										{
											dir = new
											Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments), "Designs");
										}

										if (!dir.Exists())
										{
											dir.Mkdirs();
										}

										// If the folder still does not exist after Mkdirs, the
										// bitmap is released and nothing is shared.
										if (dir.Exists())
										{
											//add element name to where we save image as name, first get element lowercase name..

											var sfilename = element.TextTop.ToLower();

											Java.IO.File bmpfile = new Java.IO.File(dir, sfilename + ".jpg");

											var fstream = new System.IO.FileStream(bmpfile.AbsolutePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

											// A design with the same lowercase title replaces the
											// earlier file, because the stream opens with
											// FileMode.Create.
											monoImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 60, fstream);

											fstream.Close();
											fstream.Dispose();
											fstream = null;

											monoImage.Recycle();
											monoImage.Dispose();
											monoImage = null;

											//share it
											MainThread.BeginInvokeOnMainThread(async () =>
											{
												// The share request is made on the main thread after
												// the stream has been closed, so the shared file is
												// complete.
												await Share.RequestAsync(new ShareFileRequest
												{
													Title = "Share",
													File = new ShareFile(bmpfile.AbsolutePath)
												});
											});
										}
										else
										{
											monoImage.Recycle();
											monoImage.Dispose();
											monoImage = null;
										}
									}
									else
									{
										Android.Widget.Toast.MakeText(App._lastcontext, "Please Save Design in Desigh View First\nAnd Try Again", ToastLength.Long).Show();
									}
								}
								catch (Exception ex)
								{
									var doh = ex.Message;
								}
							};


							projectImages.Add(element);
						}
					}
				}
				// Only design rows count here, so a folder with no .plcd files gets the
				// placeholder row.
				if (projectImages.Count < 1)
				{
					//add blank entry
					StringElement noProjectsElement = new StringElement("No projects created to share.", Resource.Layout.blank)
					{
						Value = "Create a new project by tapping the red wellies."
					};
					projectImages.Add(noProjectsElement);
				}

				var exit = new Section("");
				StringElement exitElement = new StringElement("Exit", Resource.Layout.blank) { FontSize = 28, FontColor = Color.Blue, bCenter = true };

				exitElement.Click += (sender, e) =>
				{
					try
					{
						if (dialog != null)
						{
							dialog.Dismiss();
						}
					}
					catch
					{
						//whatever
					}
				};

				exit.Add(exitElement);

				var root = new RootElement("")
				{
					projectImages,
					exit
				};

				var da = new DialogAdapter(_contentView.Context, root, null);

				ListView lv = new ListView(_contentView.Context)
				{
					Adapter = da
				};

				dialog = new Dialog(_contentView.Context, Resource.Style.DialogTheme);

				dialog.SetTitle("Share CyroLix Project Image");
				dialog.RequestWindowFeature((int)Android.Views.WindowFeatures.LeftIcon);
				dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.LightGray));
				// Half the screen width, widened to 75 percent under the same height and density
				// rule as PresentHelpOptions, at full screen height.
				var nWidth = Resources.DisplayMetrics.WidthPixels / 2;
				if ((Resources.DisplayMetrics.HeightPixels > 720 && Resources.DisplayMetrics.Density > 2) ||
						(Resources.DisplayMetrics.HeightPixels <= 720 && Resources.DisplayMetrics.Density >= 2))
					nWidth = (int)(Resources.DisplayMetrics.WidthPixels * .75);

				dialog.Window.SetLayout(nWidth, Resources.DisplayMetrics.HeightPixels);
				dialog.SetContentView(lv);
				dialog.SetFeatureDrawableResource(Android.Views.WindowFeatures.LeftIcon, Resource.Drawable.nav_ralradex);
				dialog.Window.SetGravity(GravityFlags.Top | GravityFlags.Center);
				dialog.SetCanceledOnTouchOutside(true);
				dialog.SetCancelable(true);

				dialog.Show();
			}
			catch
			{
				//who cares
			}
		}

		/// <summary>
		/// Empty override; the screen is built by the lifecycle methods and the button code, not
		/// from the model.
		/// </summary>
		public override void Render()
		{
		}
	}
}
#pragma warning restore CS0618 // Type or member is obsolete
