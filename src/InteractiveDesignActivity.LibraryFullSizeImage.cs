/*
 * Lets the user pick a library image to add to a design. A click on a grid item either shows trial
 * users a purchase prompt or requests a loading view and, one second later, starts an asynchronous
 * fetch of the full-size image. That fetch reports any failure as an alert titled with the image
 * name and then removes the loading view. One helper shows a list in a dialog pinned to the top
 * right, and another closes the grid and category list.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Android.App;
using Android.Graphics;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MonoCross.Utilities;
using MonoCross.Navigation;
using MonoCross.Droid;
using ProPresenter;
using TelnoBex;
using TelnoBex.Helpers;

namespace TelnoBex.Droid
{
	public partial class InteractiveDesignActivity : MonoCross.Droid.MXFragmentView<ProPresenter.InteractiveDesign>
	{
		/// <summary>
		/// The dialog is returned through ref, so the caller keeps hold of it; if setup throws, an
		/// alert is shown instead.
		/// </summary>
		private void ShowAddImageDialog(ref Dialog imageDialog, ListView listView, int width, int height, string alertTitle)
		{
			try
			{
				imageDialog = new Dialog(View.Context, Android.Resource.Style.Theme);
				imageDialog.SetTitle("Add Image To Design");
				imageDialog.Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Color.Transparent));
				imageDialog.Window.SetLayout(width, height);
				listView.SetBackgroundColor(Color.Argb(240, 200, 200, 200));
				imageDialog.SetContentView(listView);
				imageDialog.Window.SetGravity(GravityFlags.Top | GravityFlags.Right);
				// Touching outside does not close the dialog, but the back key still cancels it.
				imageDialog.SetCanceledOnTouchOutside(false);
				imageDialog.SetCancelable(true);
				imageDialog.Show();
			}
			catch
			{
				ProPresenter.App.ShowAlertDialog(alertTitle, "Unable to get image at this time.", false);
			}
		}

		private void OnLibraryImageClick(HttpImageGridView imageGrid, HttpImageExpandableListView categoryList, AdapterView.ItemClickEventArgs e)
		{
			try
			{
				// Trial users are stopped here unless the database file name contains "Free";
				// Purchase starts billing and OK only closes the prompt.
				if (ProPresenter.App.bIsInTrial && !ProPresenter.App.DBFile.Contains("Free"))
				{
					string message = "Use of the full size images is only available after purchasing access to the image library.  Once you have purchased you will be able to place the full size images in a project.\nYou can also purchase access to the image library on the Home page";
					AlertDialog.Builder builder = new AlertDialog.Builder(View.Context);
					builder.SetPositiveButton("OK", (sender2, e2) => { });
					builder.SetNegativeButton("Purchase", (sender3, e3) =>
					{
						try
						{
							MainActivity.CheckBilling(true, View);
						}
						catch
						{
						}
					});
					builder.SetTitle("PRO Landscape Home");
					builder.SetMessage(message);
					builder.SetCancelable(true);
					builder.Create().Show();
					return;
				}

				// A negative position, a null entry or an empty remote URL leaves the click with
				// no effect.
				if (e.Position >= 0)
				{
					ProPresenter.LandscapeObject obj = imageGrid.hila[e.Position];
					if (obj != null && !string.IsNullOrEmpty(obj.RemoteImageUrl))
					{
						Activity.RunOnUiThread(() =>
						{
							ProPresenter.App.ShowLoadingView("Getting full size image, please wait...", View.Context);
						});
						// The fetch is posted to run one second after the loading view is
						// requested.
						View.PostDelayed(() => LoadFullRemoteImage(obj, imageGrid, categoryList), 1000L);
					}
				}
			}
			catch
			{
			}
		}

		private async void LoadFullRemoteImage(ProPresenter.LandscapeObject obj, HttpImageGridView imageGrid, HttpImageExpandableListView categoryList)
		{
			try
			{
				await GetFullRemoteImage(obj, imageGrid, categoryList);
			}
			catch
			{
				// An async void method must not let an error out, or it ends the app.
				ProPresenter.App.ShowAlertDialog(obj.Name, "Unable to get image at this time.", false);
			}
			finally
			{
				// Runs whether the fetch completes or fails, so the loading view is always
				// removed.
				ProPresenter.App.DisposeLoadingView();
			}
		}

		/// <summary>
		/// Either argument may be null, and a null one is skipped.
		/// </summary>
		private static void DismissImageDialogs(HttpImageGridView imageGrid, HttpImageExpandableListView categoryList)
		{
			if (imageGrid != null)
				imageGrid.Dismiss();
			if (categoryList != null)
				categoryList.Dismiss();
		}
	}
}
