/*
 * A partial Android fragment view for the interactive design screen keeps selection, drag, zoom,
 * dirty and popup state in fields. It resets the main activity's cached views when its model
 * carries no content. It also manages a banner ad shown in a popup window at the bottom of the
 * screen. The ad code runs only while a trial flag is set. StartAdMob builds the ad view and popup
 * once and reuses them, and ShowAdBar then hides or reshows that same popup, so it does nothing
 * until StartAdMob has created and shown it.
 */
using MonoCross.Droid;
using Android.Widget;
using Android.Views;
using PointF = Android.Graphics.PointF;
using MonoCross.Navigation;
using Android.App;
using System.Collections.Generic;

namespace TelnoBex.Droid
{
	public partial class InteractiveDesignActivity : MXFragmentView<ProPresenter.InteractiveDesign>
	{

		public InteractiveDesignActivity.LayerImageView selectedView = null;
		public InteractiveDesignActivity.LayerImageView handleView = null;
		public int nViewXOffset = 0;
		public float fImageScale = 1.0f;
		public int nDisplayWidth = 0;
		public int nDisplayHeight = 0;
		public int nViewHeight = 0;
		public bool bIsZoomed = false;
		public float fLastZoomFactor = 1.0f;
		public float fDragX = 0;
		public float fDragY = 0;
		public float fGalleryBitmapSize = 100.0f;
		public float fGalleryWidth = 350.0f;
		public float fBaseHeight = 0;
		public bool bDoInitialZoom = false;
		public float fInitialZoomFactor = 1.0f;
		public bool bIsDirty = false;
		public bool bIsBackgroundDirty = false;
		public bool bCancelExit = false;
		public bool bBackKey = false;
		public bool bBackKeyPressed = false;
		public bool bHomePressed = false;
		public bool bShowPressed = false;
		public bool bNewDesign = false;
		public bool bLockBackground = false;
		public bool bPointerDown = false;
		public bool bIsMoving = false;
		public bool bPatternMode = false;
		int nBackImageWidth = 0;
		int nBackImageHeight = 0;
		List<string> _subcategory = null;
		List<int> _isfavorite = null;
		PopupWindow pop = null;

		public int nGlobalHandleSize = 40;

		List<PointF> PatternPoints;
		PatternPolygon patternPolygon;

		const int TAKE_PICTURE = 1234;
		const int SELECT_PICTURE = 5678;

		PopoverExpandableListView popover;
		public static bool bDidSave = false;
		static Toast _t;
		Android.Gms.Ads.AdView ad = null;
		Android.Widget.PopupWindow adpop = null;
		PopupWindow popseek = null;
		SeekBar seek = null;
		int seekW = 0;
		int seekH = 0;
		List<int> _FlipList = null;

		public override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			// When the model is null, or has neither Files nor Items, the cached home and design
			// views and the design and presentation lists on MainActivity are cleared, and the
			// dropdown goes back to its first entry.
			if (Model == null)
			{
				MainActivity.homeView = null;
				MainActivity.designView = null;
				MainActivity.designList = null;
				MainActivity.presentationList = null;
				MainActivity._legacybar.DropDownSelectedItemPosition = 0;
				MainActivity.SelectDropDownItem(0);
			}
			else if (Model != null && Model.Files == null && Model.Items == null)
			{
				MainActivity.homeView = null;
				MainActivity.designView = null;
				MainActivity.designList = null;
				MainActivity.presentationList = null;
				MainActivity._legacybar.DropDownSelectedItemPosition = 0;
				MainActivity.SelectDropDownItem(0);
			}

		}

		private void ShowAdBar(bool bShow)
		{
			// The method returns early only when both trial flags are false; either one being true
			// lets the ad code run.
			if (!ProPresenter.App.bIsInTrial)
				if (!ProPresenter.App.Settings.IsInTrial)
					return;

			// The method acts only on an existing popup that is currently showing; otherwise both
			// branches fall through.
			if (adpop != null)
			{
				if(!bShow)	// hide the bar
					if (adpop.IsShowing && adpop.ContentView != null)
					{
						adpop.ContentView.Visibility = ViewStates.Gone;
						// Hiding keeps the window open but makes its content gone and shrinks it
						// to 1 by 1 pixel, so the show branch can resize the same window later.
						adpop.Update(1,1);
					}
				if (bShow)	// show the bar
					if (adpop.IsShowing && adpop.ContentView != null)
					{
						// Height falls back first to the stored app-wide ad height and then to 100
						// pixels; width falls back to the app view width.
						int h = ad.AdSize.GetHeightInPixels(ProPresenter.App._lastcontext);
						if (h < 1) h = ProPresenter.App.nAdViewHeight;
						if (h < 1) h = 100;
						int w = ad.AdSize.GetWidthInPixels(ProPresenter.App._lastcontext);
						if (w < 1) w = ProPresenter.App.nAppViewWidth;
						// y is the smaller display dimension, used as the bottom edge; on a 1920
						// by 1080 display with h = 100, the bar's top lands at 1080 - 100 = 980.
						int y = Resources.DisplayMetrics.HeightPixels;
						if (Resources.DisplayMetrics.HeightPixels > Resources.DisplayMetrics.WidthPixels) y = Resources.DisplayMetrics.WidthPixels;

						adpop.Update(0,y - h, w, h);
						adpop.ContentView.Visibility = ViewStates.Visible;
					}
			}			
		}


		private void StartAdMob(View v)
		{
			if (!ProPresenter.App.bIsInTrial)
				if (!ProPresenter.App.Settings.IsInTrial)
					return;

			try
			{
				if (v == null)
					return;

				// The first call creates the smart-banner AdView and its popup; later calls only
				// reshow the existing popup if it is not showing.
				if (adpop == null || ad == null)
				{
					if(ad == null)
					{
						ad = new Android.Gms.Ads.AdView(ProPresenter.App._lastcontext);
						if (ad == null)
							return;
						ad.AdSize = Android.Gms.Ads.AdSize.SmartBanner;
						ad.AdUnitId = ProPresenter.AppID.ADUnitID;
					}

					Android.Gms.Ads.AdRequest.Builder b = new Android.Gms.Ads.AdRequest.Builder();
					if (b == null)
						return;
					ad.LoadAd(b.Build());

					int h = ad.AdSize.GetHeightInPixels(ProPresenter.App._lastcontext);
					if (h < 1) h = 100;
					int w = ad.AdSize.GetWidthInPixels(ProPresenter.App._lastcontext);
					if (w < 1) w = ProPresenter.App.nAppViewWidth;

					// The first measured width and height are stored app-wide; once set, the
					// stored values replace later measurements, so every popup gets the same size.
					if (ProPresenter.App.nAdViewWidth < 1) ProPresenter.App.nAdViewWidth = w;
					else w = ProPresenter.App.nAdViewWidth;
					if (ProPresenter.App.nAdViewHeight < 1) ProPresenter.App.nAdViewHeight = h;
					else h = ProPresenter.App.nAdViewHeight;

					adpop = new PopupWindow(ad, w, h);

					if (adpop == null)
						return;

					// The popup background is a translucent grey with alpha 200.
					adpop.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Argb(200,200,200,200)));
					int y = Resources.DisplayMetrics.HeightPixels;
					if (Resources.DisplayMetrics.HeightPixels > Resources.DisplayMetrics.WidthPixels) y = Resources.DisplayMetrics.WidthPixels;
					adpop.ShowAtLocation(v, GravityFlags.NoGravity, 0, y - h);
				}
				else if (adpop != null)
				{
					if (!adpop.IsShowing)
					{
						// The reshow path recomputes only the height; the window keeps the width
						// it was created with.
						int h = ad.AdSize.GetHeightInPixels(ProPresenter.App._lastcontext);
						if (h < 1) h = 100;
						if (ProPresenter.App.nAdViewHeight < 1) ProPresenter.App.nAdViewHeight = h;
						else h = ProPresenter.App.nAdViewHeight;

						int y = Resources.DisplayMetrics.HeightPixels;
						if (Resources.DisplayMetrics.HeightPixels > Resources.DisplayMetrics.WidthPixels) y = Resources.DisplayMetrics.WidthPixels;

						adpop.ShowAtLocation(v, GravityFlags.NoGravity, 0, y - h);
					}
				}
			}
			catch{
			}
		}
	}
}
