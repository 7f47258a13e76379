// Stand-in for UrlImageViewHelper: downloads an image url into an ImageView on a small background queue.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Widget;
using AndroidStandIn;

namespace UrlImageViewHelper
{
    // The placeholder shows at once; the picture, decoded off the main thread, replaces it on the main thread
    // if the view still wants that url. The callback gets (view, bitmap or null on failure, url, loaded from
    // cache). CancelPendingDownloads drops the queue and what is under way.
    public static class UrlImageViewHelper
    {
        const int Workers = 2, CacheSize = 100;

        class Request
        {
            public ImageView View;
            public string Url;
            public Action<ImageView, Bitmap, string, bool> Callback;
            public int Generation;
        }

        static readonly object _lock = new object();
        static readonly Queue<Request> _queue = new Queue<Request>();
        static readonly Dictionary<ImageView, string> _wanted = new Dictionary<ImageView, string>();
        static readonly Dictionary<string, byte[]> _cache = new Dictionary<string, byte[]>();
        static readonly Queue<string> _cacheOrder = new Queue<string>();
        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static int _running, _generation;

        public static void SetUrlDrawable(this ImageView imageView, string url, int defaultResource,
            Action<ImageView, Bitmap, string, bool> callback)
        {
            if (defaultResource != 0) imageView.SetImageResource(defaultResource);
            byte[] cached;
            lock (_lock)
            {
                _wanted[imageView] = url;
                _cache.TryGetValue(url ?? "", out cached);
            }
            if (cached != null)
            {
                Deliver(new Request { View = imageView, Url = url, Callback = callback, Generation = _generation },
                    BitmapFactory.DecodeByteArray(cached, 0, cached.Length), true);
                return;
            }
            lock (_lock)
            {
                _queue.Enqueue(new Request { View = imageView, Url = url, Callback = callback, Generation = _generation });
                if (_running >= Workers) return;
                _running++;
            }
            Task.Run(Work);
        }

        public static void CancelPendingDownloads()
        {
            lock (_lock)
            {
                _queue.Clear();
                _wanted.Clear();
                _generation++;
            }
        }

        static void Work()
        {
            while (true)
            {
                Request request;
                lock (_lock)
                {
                    if (_queue.Count == 0)
                    {
                        _running--;
                        return;
                    }
                    request = _queue.Dequeue();
                }
                Bitmap bitmap = null;
                try
                {
                    byte[] data = _http.GetByteArrayAsync(request.Url).GetAwaiter().GetResult();
                    bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                    if (bitmap != null) Remember(request.Url, data);
                }
                catch (Exception) { }
                Deliver(request, bitmap, false);
            }
        }

        /// <summary>
        /// Downloads are kept only in memory here, at most 100, the oldest dropped first, so a new
        /// process fetches them again; UrlImageViewHelper itself also keeps them as files in the
        /// app's cache folder.
        /// </summary>
        static void Remember(string url, byte[] data)
        {
            lock (_lock)
            {
                if (_cache.ContainsKey(url)) return;
                _cache[url] = data;
                _cacheOrder.Enqueue(url);
                if (_cacheOrder.Count > CacheSize) _cache.Remove(_cacheOrder.Dequeue());
            }
        }

        static void Deliver(Request request, Bitmap bitmap, bool fromCache)
        {
            Action show = () =>
            {
                lock (_lock)
                {
                    string url;
                    if (request.Generation != _generation || !_wanted.TryGetValue(request.View, out url) || url != request.Url)
                        return;
                    _wanted.Remove(request.View);
                }
                if (bitmap != null) request.View.SetImageBitmap(bitmap);
                request.Callback?.Invoke(request.View, bitmap, request.Url, fromCache);
            };
            if (Host.IsMainThread) show();
            else Host.Post(show);
        }
    }
}
