// Stand-in for Google Mobile Ads (Xamarin.GooglePlayServices.Ads, not served here): there is no ad
// network, so every ad load fails with "no fill" and the app shows its placeholder.
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static void Initialize(Context context, string applicationCode)
        {
        }
    }

    public class AdSize : Java.Lang.Object
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdRequest : Java.Lang.Object
    {
        public const int ErrorCodeNoFill = 3;

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdFailedToLoad(int errorCode)
        {
        }

        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdLeftApplication()
        {
        }
    }

    public class AdView : ViewGroup
    {
        public AdView(Context context) : base(context)
        {
        }

        public string AdUnitId { get; set; }
        public AdSize AdSize { get; set; }
        public AdListener AdListener { get; set; }

        /// <summary>
        /// Answers later on the main thread, as a network request would.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            Application.SynchronizationContext.Post(_ => AdListener?.OnAdFailedToLoad(AdRequest.ErrorCodeNoFill), null);
        }
    }
}
