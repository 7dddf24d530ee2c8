/*
 * Marks videos as seen or not seen and announces the change. Each change runs under one shared
 * async lock, writes through a seen or not-seen query, and rebuilds home info. It then raises
 * VideoSeenChanged with the channel id through the main-thread dispatcher. The single-video path
 * can look up a missing channel id; the batch path cannot.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Plugin.Settings;
using TELVERIX.AsyncHelpers;
using TELVERIX.DataAccess;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Domain;
using TELVERIX.Helpers;
using TELVERIX.Helpers.IOC;
using TELVERIX.Services;
using GoogleAnalytics;

namespace TELVERIX.Common
{
    public static class VideoSeenManager
    {

        #region VideoSeenChanged

        public static event EventHandler<string> VideoSeenChanged;
        private static void RaiseChannelVideoSeenChanged(string channelId)
        {
            ServiceLocator.Resolve<IMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                VideoSeenChanged?.Invoke(null, channelId);
            });
        }
        #endregion


        /// <summary>
        /// Shared by both methods, so single and batch changes never interleave their write and
        /// home-rebuild steps.
        /// </summary>
        private static readonly AsyncLock _ChangeVideoSeenInfoAsyncAsyncLock = new AsyncLock();
        internal static async Task ChangeVideoSeenInfoAsync(string channelId, string videoId, bool value)
        {
            // Sent before the lock is taken, so every call is counted even if it waits or later
            // fails.
            EasyTracker.GetTracker().SendEvent("action", "ChangeVideoSeenInfoAsync", videoId, 0);

            using (await _ChangeVideoSeenInfoAsyncAsyncLock.LockAsync())
            {
                // A null or empty channelId is resolved from the video, so both the write and the
                // event use the video's channel.
                if (string.IsNullOrEmpty(channelId))
                {
                    var chan = await new GetChannelInfoForVideoIdQuery(videoId).ExecuteAsync();
                    channelId = chan.ChannelId;
                }

                if (value)
                {
                    await new SetVideoAsSeenQuery(videoId, channelId).ExecuteAsync();
                }
                else
                {
                    await new SetVideoAsNotSeenQuery(videoId, channelId).ExecuteAsync();
                }

                await new CreateInfoOnHomeQuery().ExecuteAsync();

                RaiseChannelVideoSeenChanged(channelId);
            }
        }

        /// <summary>
        /// Uses channelId as given, with no lookup and no analytics event; a single query covers
        /// the whole list.
        /// </summary>
        internal static async Task ChangeVideosSeenInfoAsync(string channelId, List<string> videosIds, bool value)
        {
            using (await _ChangeVideoSeenInfoAsyncAsyncLock.LockAsync())
            {
                if (value)
                {
                    await new SetVideosAsSeenQuery(videosIds, channelId).ExecuteAsync();
                }
                else
                {
                    await new SetVideosAsNotSeenQuery(videosIds, channelId).ExecuteAsync();
                }

                await new CreateInfoOnHomeQuery().ExecuteAsync();

                RaiseChannelVideoSeenChanged(channelId);
            }

        }

    }
}
