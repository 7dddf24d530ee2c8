/*
 * Declares per-user, per-channel tracking of seen videos: reading the IDs seen in a channel, and
 * marking one video or a list of videos as seen or not seen.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELVERIX.DataAccess
{
    public interface IVideoWatchedStorageService
    {
        Task<List<string>> GetSeenVideoAsync(string userId, string channelId);

        Task SetVideoAsNotSeenAsync(string userId, string videoId, string channelId);
        Task SetVideosAsNotSeenAsync(string userId, List<string> videoIds, string channelId);

        Task SetVideoAsSeenAsync(string userId, string videoId, string channelId);
        Task SetVideosAsSeenAsync(string userId, List<string> videoIds, string channelId);
    }
}
