/*
 * Subscribes the user to a channel and announces it. Under one async lock it adds the
 * subscription, refreshes the channel's info, seen videos and uploaded playlist, and rebuilds home
 * info. It then raises ChannelSubscribed through the main-thread dispatcher. Failures are recorded
 * for analytics and reported as false rather than thrown.
 */
using System;
using System.Threading.Tasks;
using TELVERIX.AsyncHelpers;
using TELVERIX.DataAccess;
using TELVERIX.Domain;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;

namespace TELVERIX.Common
{
    public static class ChannelSubscriptionManager
    {

        #region Channel subscribed

        /// <summary>
        /// Static events with a null sender; they are raised inside the action handed to
        /// IMainThreadDispatcher, not on the caller's thread.
        /// </summary>
        public static event EventHandler<Subscription> ChannelSubscribed;
        private static void RaiseChannelSubscribed(Subscription subscription)
        {
            ServiceLocator.Resolve<IMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                ChannelSubscribed?.Invoke(null, subscription);
            });
        }


        public static event EventHandler<string> ChannelUnsubscribed;
        private static void RaiseChannelUnsubscribed(string channelId)
        {
            ServiceLocator.Resolve<IMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                ChannelUnsubscribed?.Invoke(null, channelId);
            });
        }
        #endregion


        /// <summary>
        /// Serialises subscribe calls, so two subscriptions started together never run their
        /// refresh steps at the same time.
        /// </summary>
        private static AsyncLock _SubscribeToChannelAsyncLock = new AsyncLock();
        /// <summary>
        /// Returns true only if every step completes. Any exception, including one from a refresh
        /// query, returns false and skips ChannelSubscribed, even if the subscription had already
        /// been added.
        /// </summary>
        public static async Task<bool> TrySubscribeToChannelAsync(string channelId)
        {
            using (await _SubscribeToChannelAsyncLock.LockAsync())
            {
                try
                {

                    var created = await new AddSubscriptionQuery(channelId).ExecuteAsync();

                    // Fetch video to eventually update seen video, asynchronously
                    var getSeenVideoTask = (new GetSeenVideosForChannelQuery(channelId)
                    { DisableReadFromCache = true, ResultWillBeIgnored = true })
                            .ExecuteAsync();

                    // Runs while the seen-videos query is still in flight; its
                    // UploadedVideoPlaylistId feeds the playlist query below.
                    var info = await new GetChannelInfoQuery(channelId)
                    { DisableReadFromCache = true, ResultWillBeIgnored = false }
                        .ExecuteAsync();

                    await getSeenVideoTask;     //To be sure we have seen videos updated (:

                    // Get up to now list of videos
                    await new GetPlaylistItemItemsQuery(info.UploadedVideoPlaylistId)
                    { DisableReadFromCache = true, ResultWillBeIgnored = true }.ExecuteAsync();


                    await new CreateInfoOnHomeQuery().ExecuteAsync();

                    RaiseChannelSubscribed(created);

                    return true;
                }
                catch (Exception e)
                {
                    ErrorManagementService.RecordExceptionForAnalytic(e, nameof(ChannelSubscriptionManager), "SubscribeToChannelAsync");
                    return false;
                }
            }
        }

    }
}
