// Stand-in for Android's android.webkit.WebView and WebSettings (no browser: the loaded URL is recorded).
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        bool supportZoom = true;

        internal WebSettings() { }

        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadsImagesAutomatically { get; set; } = true;
        public bool DisplayZoomControls { get; set; } = true;
        public void SetSupportZoom(bool support) => supportZoom = support;
        public bool SupportZoom() => supportZoom;
    }

    public class WebView : View
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        /// <summary>
        /// Unlike Android, no page is fetched here, so no WebViewClient or WebChromeClient callback
        /// ever follows this call.
        /// </summary>
        public void LoadUrl(string url)
        {
            Url = url;
            Invalidate();
        }
    }
}
