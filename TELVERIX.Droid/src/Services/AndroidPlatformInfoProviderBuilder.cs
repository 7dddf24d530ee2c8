/*
 * Supplies platform details and settings for the analytics tracker. GetPlatformInfoProvider
 * describes the client from the given user id, the HTTP user agent, the UI language and the
 * display size. ConfigureTracker stamps a fixed app name and the version code on a tracker.
 * GetTrackerId returns a fixed tracker id.
 */
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Content.Res;
using GoogleAnalytics;
using GoogleAnalytics.Core;

namespace TELVERIX.Droid.Services
{
    public class AndroidPlatformInfoProviderBuilder : IPlatformInfoProviderBuilder
    {
        public PlatformInfoProvider GetPlatformInfoProvider(string myUserId)
        {
            var userAgent = Java.Lang.JavaSystem.GetProperty("http.agent");
            // TwoLetterISOLanguageName gives codes such as "fr" for a fr-CA culture.
            var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            // Screen and viewport both come from the system display metrics in pixels, so they are
            // always equal, for example 1080 by 1920.
            return new PlatformInfoProvider()
            {
                AnonymousClientId = myUserId,
                ScreenResolution = new Dimensions(Resources.System.DisplayMetrics.WidthPixels, Resources.System.DisplayMetrics.HeightPixels),
                UserAgent = userAgent,
                UserLanguage = language,
                ViewPortResolution = new Dimensions(Resources.System.DisplayMetrics.WidthPixels, Resources.System.DisplayMetrics.HeightPixels)
            };
        }

        public void ConfigureTracker(Tracker tracker)
        {
            var context = Application.Context;
            var pm = context.ApplicationContext.PackageManager;
            var appInfo = pm.GetPackageInfo(context.ApplicationContext.PackageName, 0);
            var version = appInfo.VersionCode;

            tracker.AppName = "Youtube Channel Tracker Android";
            tracker.AppVersion = version.ToString();
        }

        public string GetTrackerId()
        {
            return "UA-XXXXXXXXX-X";
        }
    }
}
