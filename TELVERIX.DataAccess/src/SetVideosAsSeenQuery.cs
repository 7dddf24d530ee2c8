/*
 * Marks a batch of one channel's videos as seen. It gets the user id through GetUserInfoQuery,
 * records the ids with the watch storage service, upserts matching SeenVideo rows locally, and
 * then clears the memory cache of a GetSeenVideosForChannelQuery for that channel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Domain;

// ReSharper disable once CheckNamespace
namespace TELVERIX.DataAccess
{
    /// <summary>
    /// Batch form of SetVideoAsSeenQuery for one channel.
    /// </summary>
    public class SetVideosAsSeenQuery : StandardWriteQueryBase<List<SeenVideo>>
    {
        private readonly string _channelId;
        private readonly List<string> _videoIds;

        protected override string UriSuffix
        {
            get { return "unused"; }
        }

        public SetVideosAsSeenQuery(List<string> videoIds, string channelId)
        {
            _channelId = channelId;
            _videoIds = videoIds;
        }

        protected override async Task<List<SeenVideo>> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            // The remote write is awaited first, so if it throws, no local rows are written.
            var user = await new GetUserInfoQuery().ExecuteAsync().ConfigureAwait(false);
            await VideoWatchedStorageService.SetVideosAsSeenAsync(user.Id, _videoIds, _channelId).ConfigureAwait(false);

            // Each id becomes a row tied to this channel; an empty id list gives an empty
            // transaction and an empty result.
            var toReturn = _videoIds
                .Select(id => new SeenVideo { ChannelId = _channelId, Id = id })
                .ToList();

            // One transaction for all rows; duplicate ids end up as a single row.
            await StandardQueryBase.DbConnectionAsync.RunInTransactionAsync(con =>
            {
                foreach (var video in toReturn)
                    con.InsertOrReplace(video);
            }).ConfigureAwait(false);

            // Cleared only after the local rows are committed.
            new GetSeenVideosForChannelQuery(_channelId).ClearMemoryCacheForQuery();
            return toReturn;
        }
    }
}
