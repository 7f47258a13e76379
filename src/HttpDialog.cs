/*
 * Shows full-screen dialogs for browsing remote images: a shared base dialog holds the owning
 * activity and context, one subclass shows a search box over an expandable list, and another shows
 * a grid of results. Callers first construct a dialog, which inflates and styles its layout, and
 * then call GetData to build an adapter and attach it. The grid dialog pauses thumbnail loading
 * during flings and rebinds its items when scrolling stops. When the grid dialog stops, it
 * releases its adapter, its grid and any pending image downloads.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Net;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.IO;
using Android.Database;
using Android.Provider;
using Android.Content.PM;


using Android.Widget;
using Android.Views;

using ProPresenter;

namespace TelnoBex.Droid
{
  /// <summary>
  /// Base for the image dialogs; passing the platform's base Theme style to the Dialog constructor
  /// styles the window with that theme instead of a dialog theme.
  /// </summary>
  public abstract class HttpDialog : Dialog
  {
    /// <summary>
    /// Private to this class, so each subclass declares its own public _ida to expose the activity.
    /// </summary>
    InteractiveDesignActivity _ida;
    Context _context = null;

    public HttpDialog(Context context, InteractiveDesignActivity ida)
    : base(context, Android.Resource.Style.Theme)
    {
      _ida = ida;
      _context = context;
    }

      public override void Dismiss()
      {
          base.Dismiss();
      }
   }


  /// <summary>
  /// Category browser: a search box above an expandable list that GetData fills.
  /// </summary>
  public class HttpImageExpandableListView : HttpDialog
  {
    public InteractiveDesignActivity _ida = null;
    public ExpandableListView expandableistView = null;
    public SearchView searchView = null;
    public Button exitButton = null;
    public HttpImageExpandableListAdapter iela = null;

    public HttpImageExpandableListView(Context context, InteractiveDesignActivity ida)
    : base(context, ida)
    {
      SetContentView(Resource.Layout._HttpImageExpandableListView);
      searchView = FindViewById<SearchView>(Resource.Id._HttpImageSearchView);
      searchView.SetQueryHint("Press for name search");
      // Not focusable, so the search field does not take focus when the dialog opens.
      searchView.Focusable = false;
      searchView.FocusableInTouchMode = false;
      exitButton = FindViewById<Button>(Resource.Id._HttpImageExitButton);
      exitButton.Text = "Cancel";
      // The transparent background and blue text draw the button as plain text, aligned right.
      exitButton.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
      exitButton.SetTextColor(Android.Graphics.Color.Blue);
      exitButton.TextSize = 18;
      exitButton.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
      expandableistView = FindViewById<ExpandableListView>(Resource.Id._HttpImageExpandableListView);
      expandableistView.SetDrawSelectorOnTop(true);
      // A transparent cache hint lets the list background show through while scrolling.
      expandableistView.CacheColorHint = Android.Graphics.Color.Transparent;

      _ida = ida;
    }


    /// <summary>
    /// Replaces any earlier adapter and hands nGallerySize to the adapter unchanged; it needs the
    /// list view found by the constructor.
    /// </summary>
    public void GetData(List<HttpCategories> list, int nGallerySize)
    {
      iela = new HttpImageExpandableListAdapter(LayoutInflater.FromContext(Context), list, nGallerySize);
      expandableistView.SetAdapter(iela);
    }
  }

  /// <summary>
  /// Result grid with Back and Cancel buttons and a header line that GetData fills.
  /// </summary>
  public class HttpImageGridView : HttpDialog
  {
    public InteractiveDesignActivity _ida = null;
    public GridView gridView = null;
    public TextView textView = null;
    public Button httpexitButton = null;
    public Button httpcancelButton = null;
    public HttpImageListAdapter hila = null;
    Context _context = null;

    public HttpImageGridView(Context context, InteractiveDesignActivity ida)
    : base(context, ida)
    {
      // Any failure while inflating or styling is swallowed, which can leave later fields null;
      // GetData and OnStop check gridView before using it.
      try
      {
        SetContentView(Resource.Layout._HttpImageGridView);
        httpexitButton = FindViewById<Button>(Resource.Id._HttpImageEnixButton);
        httpexitButton.Text = "Back";
        httpexitButton.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
        httpexitButton.SetTextColor(Android.Graphics.Color.Blue);
        httpexitButton.TextSize = 18;
        httpexitButton.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
        textView = FindViewById<TextView>(Resource.Id._HttpImageTextView);
        textView.Focusable = false;
        textView.FocusableInTouchMode = false;
        textView.SetTextColor(Android.Graphics.Color.Black);
        textView.TextSize = 14;
        textView.Gravity = GravityFlags.CenterVertical | GravityFlags.Center;
        httpcancelButton = FindViewById<Button>(Resource.Id._HttpImageCancelButton);
        httpcancelButton.Text = "Cancel";
        httpcancelButton.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
        httpcancelButton.SetTextColor(Android.Graphics.Color.Blue);
        httpcancelButton.TextSize = 18;
        httpcancelButton.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
        gridView = FindViewById<GridView>(Resource.Id._HttpImageGridView);
        if (gridView != null)
        {
          gridView.SetDrawSelectorOnTop(true);
          gridView.SetBackgroundColor(Android.Graphics.Color.LightGray);
          gridView.DeferNotifyDataSetChanged();
          gridView.FastScrollEnabled = false;
          gridView.SmoothScrollbarEnabled = true;

          //the following gets thumbnails while the scroll is moving
          gridView.ScrollStateChanged += (o, e) =>
          {
            try
            {
              // The adapter is read on each event, because GetData can replace it and OnStop
              // clears it.
              var HttpGridViewAdapter = (HttpImageListAdapter)gridView.Adapter;

              if (HttpGridViewAdapter != null)
              {
                if (e.ScrollState == Android.Widget.ScrollState.Fling)
                {

                  // The window below is centred on the midpoint of the visible positions. For
                  // example, First 10 and Last 30 give size 20, plusSize 11 and middle 20, so the
                  // window runs from 9, excluded, to 31, included.
                  var firstAndLast = new
                  {
                    First = e.View.FirstVisiblePosition,
                    Last = e.View.LastVisiblePosition
                  };
                  var positions = new
                  {
                    CurrentlyDisplayedMiddle = HttpGridViewAdapter.nPosition,
                    FirstAndLast = firstAndLast
                  };

                  //Sum up the View Size
                  int nViewSize = positions.FirstAndLast.Last - positions.FirstAndLast.First;
                  //Get the "Middle" 50 percent of that
                  int plusSize = (nViewSize / 2) + 1;

                  //Since the scroll is happening, let's find the NEW MIDDLE of the view
                  positions = new
                  {
                    CurrentlyDisplayedMiddle = (
                        positions.FirstAndLast.Last + positions.FirstAndLast.First)
                        / 2,
                        FirstAndLast = firstAndLast
                  };

                  //Lets make a variable call "top"...Exclusive, as in NOT including
                  int nExclusionTop = positions.CurrentlyDisplayedMiddle - plusSize;
                  //And one called "Bottom"...Inclusive, as in IS included
                  int nInclusionBottom = positions.CurrentlyDisplayedMiddle + plusSize;
                  // Shifting keeps the window's width. For example, First 0 and Last 6 give
                  // plusSize 4, middle 3, top -1 and bottom 7, which become top 0 and bottom 8.
                  if (nExclusionTop < 0)
                  {
                    nInclusionBottom -= nExclusionTop;
                    nExclusionTop = 0;
                  }

                  // Loading is paused and pending requests are cancelled only when the adapter's
                  // nPosition falls inside the window; otherwise loading continues.
                  if ((HttpGridViewAdapter.nPosition > nExclusionTop) && (HttpGridViewAdapter.nPosition <= nInclusionBottom))
                  {
                    HttpGridViewAdapter.IsScrolling = true;
                    HttpGridViewAdapter.CancelPending();
                  }
                }
                else
                {
                  if (e.ScrollState == Android.Widget.ScrollState.Idle)
                  {
                    if (HttpGridViewAdapter.IsScrolling)
                    {
                      // Once a paused fling comes to rest, the flag is cleared first, so that
                      // NotifyDataSetChanged rebinds the visible items with loading allowed.
                      HttpGridViewAdapter.IsScrolling = false;

                      HttpGridViewAdapter.NotifyDataSetChanged();

                    }
                  }
                  // Every other state, such as a touch scroll, also clears the flag, so only a
                  // fling pauses loading.
                  HttpGridViewAdapter.IsScrolling = false;
                }
              }
            }
            catch { }
          };
        }
        _ida = ida;
        _context = context;
      }
      catch { }
    }

    /// <summary>
    /// Cancels the adapter's pending work before disposing of it, then disposes of the grid and
    /// cancels all pending UrlImageViewHelper downloads. Both fields are nulled, and errors are
    /// swallowed.
    /// </summary>
    protected override void OnStop()
    {
      base.OnStop();

      try
      {
        if (hila != null)
        {
          hila.CancelPending();
          hila.Dispose();
          hila = null;
        }
        if (gridView != null)
        {
          gridView.Dispose();
          gridView = null;
        }
        UrlImageViewHelper.UrlImageViewHelper.CancelPendingDownloads();
      }
      catch { }
    }

    /// <summary>
    /// Builds a fresh adapter from list. A non-empty scat takes priority over search, and with
    /// neither the header is empty. For example, an empty scat and a search of "red" give the
    /// header: results for search 'red'.
    /// </summary>
    public void GetData(List<LandscapeObject> list, string scat, string search)
    {
      try
      {
        hila = new HttpImageListAdapter(LayoutInflater.FromContext(Context), list);
        textView.TextSize = 18;
        textView.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
        string scntResults = string.Empty;
        if (!string.IsNullOrEmpty(scat))
          scntResults = "results in " + scat;
        else if (!string.IsNullOrEmpty(search))
          scntResults = "results for search '" + search + "'";
        textView.Text = scntResults;
        // A single item with this name means the list holds no real results, so this text replaces
        // the header.
        if (list.Count == 1 && list[0].Name == "No results found")
          textView.Text = "No results found";
        // After OnStop, gridView is null, so the adapter is built but not attached.
        if (gridView != null && hila != null)
          gridView.Adapter = hila;
      }
      catch { }
    }
  }
}
