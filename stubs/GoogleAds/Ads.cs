// Stand-in for Google Mobile Ads (Android.Gms.Ads): a view of the banner's size that shows no ads.
using System;
using Android.Content;
using Android.Views;

namespace Android.Gms.Ads
{
    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();

        // The smart banner spans the screen width; its height follows the screen height in dp
        // (32dp up to 400dp, 50dp up to 720dp, else 90dp).
        public int GetHeightInPixels(Context context)
        {
            var metrics = context.Resources.DisplayMetrics;
            float heightDp = metrics.HeightPixels / metrics.Density;
            int dp = heightDp <= 400 ? 32 : heightDp <= 720 ? 50 : 90;
            return (int)(dp * metrics.Density);
        }

        public int GetWidthInPixels(Context context)
        {
            return context.Resources.DisplayMetrics.WidthPixels;
        }
    }

    public class AdRequest
    {
        AdRequest() { }

        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdView : View
    {
        public AdView(Context context) : base(context) { }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }

        // As the real view: the size and unit id must be set first; no ad is fetched.
        public void LoadAd(AdRequest request)
        {
            if (AdSize == null || string.IsNullOrEmpty(AdUnitId))
                throw new InvalidOperationException("The ad size and ad unit ID must be set before loadAd is called.");
        }

        // No ad was loaded, so there is nothing to release.
        public void Destroy() { }
    }
}

namespace Android.Gms.Ads.Formats { internal static class NamespacePlaceholder { } }
namespace Android.Gms.Common.Apis { internal static class NamespacePlaceholder { } }
