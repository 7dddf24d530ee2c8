/*
 * Supplies one shared analytics tracker for the app. The tracker is built lazily on the first
 * GetTracker call and reused after that. Building it reads or creates a stored customer id and
 * hands that id to a platform builder resolved from the service locator.
 */
using GoogleAnalytics.Core;
using Plugin.Settings;
using System;
using TELVERIX.Helpers.IOC;

namespace GoogleAnalytics
{
    public static class EasyTracker
    {
        public static Tracker GetTracker()
        {
            return _Tracker.Value;
        }

        private static readonly Lazy<Tracker> _Tracker = new Lazy<Tracker>(() =>
        {
            // The new GUID is used only when no id is stored yet. Writing it back keeps the same
            // customer id on later runs.
            string customerId = CrossSettings.Current.GetValueOrDefault("EasyTracker_CustomerId", Guid.NewGuid().ToString());
            CrossSettings.Current.AddOrUpdateValue("EasyTracker_CustomerId", customerId);

            var platformInfoProviderBuilder = ServiceLocator.Resolve<IPlatformInfoProviderBuilder>();
            var manager = new TrackerManager(platformInfoProviderBuilder.GetPlatformInfoProvider(customerId));
            var tracker = manager.GetTracker(platformInfoProviderBuilder.GetTrackerId());
            platformInfoProviderBuilder.ConfigureTracker(tracker);
            return tracker;
        });
    }
}
