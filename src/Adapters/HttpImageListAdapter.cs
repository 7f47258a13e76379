using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using ProPresenter;

namespace TelnoBex.Droid
{
    // The image library's results grid: a cell per object with its thumbnail, fetched from the
    // catalogue server; the "not available" picture when it cannot be. No new downloads while
    // IsScrolling.
    public class HttpImageListAdapter : BaseAdapter<LandscapeObject>
    {
        readonly LayoutInflater _inflater;
        readonly List<LandscapeObject> _list;

        // The position last bound, the middle of what the grid shows.
        public int nPosition;

        public bool IsScrolling { get; set; }

        public HttpImageListAdapter(LayoutInflater inflater, List<LandscapeObject> list)
        {
            _inflater = inflater;
            _list = list ?? new List<LandscapeObject>();
        }

        public override LandscapeObject this[int position] { get { return _list[position]; } }

        public override int Count { get { return _list.Count; } }

        public override long GetItemId(int position)
        {
            return position;
        }

        // The grid's list, for the click handler to index by position.
        public HttpCategories GetSelectedProduct(int position)
        {
            if (position < 0 || position >= _list.Count) return null;
            return new HttpCategories { SubCategoryList = _list, ObjectCount = _list.Count };
        }

        // Drops the thumbnail downloads still waiting (the helper's queue is shared by the grid).
        public void CancelPending()
        {
            UrlImageViewHelper.UrlImageViewHelper.CancelPendingDownloads();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            nPosition = position;
            View cell = convertView ?? _inflater.Inflate(Resource.Layout.http_image_cell, parent, false);
            LandscapeObject lo = _list[position];
            cell.FindViewById<TextView>(Resource.Id.httpimagename).Text = lo.Name;

            ImageView image = cell.FindViewById<ImageView>(Resource.Id.httpimage);
            if (string.IsNullOrEmpty(lo.ThumbnailUrl))
                image.SetImageResource(Resource.Drawable.ic_image_notavailable);
            else
            {
                image.SetImageBitmap(null);
                if (!IsScrolling)
                    UrlImageViewHelper.UrlImageViewHelper.SetUrlDrawable(image, lo.ThumbnailUrl, 0, (iv, bmp, url, cached) =>
                    {
                        if (bmp == null) iv.SetImageResource(Resource.Drawable.ic_image_notavailable);
                    });
            }
            return cell;
        }
    }
}
