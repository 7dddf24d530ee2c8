/*
 * Contract supplying the analytics platform info provider, tracker configuration and tracker id.
 */
using GoogleAnalytics.Core;

namespace GoogleAnalytics
{
    public interface IPlatformInfoProviderBuilder
    {
        PlatformInfoProvider GetPlatformInfoProvider(string myUserId);
        void ConfigureTracker(Tracker t);
        string GetTrackerId();
    }
}
