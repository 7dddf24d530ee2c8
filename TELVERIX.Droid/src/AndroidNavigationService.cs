/*
 * Handles page navigation on Android by starting one activity per page from the activity that the
 * CurrentActivity plugin reports as current, and goes back by finishing that activity. Channel and
 * video pages get their parameter object as JSON under a single intent extra. The opened activity
 * reads it back with GetParameters, which must be given the same type that was serialized. The
 * other pages start without extras.
 */
namespace TELVERIX.Droid
{
    using Android.Content;
    using Newtonsoft.Json;
    using TELVERIX.Services;
    using TELVERIX.Droid.Views.Startup;
    using TELVERIX.Droid.Views.Home;
    using TELVERIX.Droid.Views.Channel;
    using TELVERIX.Droid.Views.VideoDisplay;
    using TELVERIX.Droid.Views.Search;
    using TELVERIX.Droid.Views.Donation;

    public class AndroidNavigationService : INavigationService
    {
        /// <summary>
        /// Both the senders and GetParameters use this one name, so a parameter written by a
        /// Navigate method is found by the activity it opens.
        /// </summary>
        public const string ExtraKey = "ExtraKey";

        /// <summary>
        /// Reads the JSON string stored under ExtraKey and deserializes it to T with
        /// Newtonsoft.Json. T should match the parameter type passed to the Navigate method that
        /// started this intent.
        /// </summary>
        public static T GetParameters<T>(Intent intent)
        {
            string text = intent.GetStringExtra(ExtraKey);
            return JsonConvert.DeserializeObject<T>(text);
        }

        public void NavigateToStartupPage()
        {
            Intent intent = new Intent(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, typeof(StartupActivity));
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        public void NavigateBack()
        {
            // The null-conditional call does nothing when no current activity is tracked.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity?.Finish();
        }

        public void NavigateToHomePage()
        {
            Intent intent = new Intent(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, typeof(HomeActivity));
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        public void DisplayChangeLogAsync()
        {
        }

        public void NavigateToChannelPage(NavigateToChannelParam navParam)
        {
            // The whole parameter object travels as one JSON string, so ChannelActivity sees only
            // the members that Newtonsoft.Json serializes.
            string data = JsonConvert.SerializeObject(navParam);

            Intent intent = new Intent(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, typeof(ChannelActivity));
            intent.PutExtra(ExtraKey, data);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        public void NavigateToVideoPage(NavigateToVideoParam navParam)
        {
            // VideoActivity gets its parameter the same way, as JSON under ExtraKey.
            string data = JsonConvert.SerializeObject(navParam);

            Intent intent = new Intent(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, typeof(VideoActivity));
            intent.PutExtra(ExtraKey, data);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        public void NavigateToSearchPage()
        {
            Intent intent = new Intent(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, typeof(SearchActivity));
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        public void NavigateToDonationPage()
        {
            Intent intent = new Intent(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, typeof(DonationActivity));
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }
    }
}
