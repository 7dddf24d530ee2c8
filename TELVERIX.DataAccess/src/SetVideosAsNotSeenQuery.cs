/*
 * Batch form of marking videos as not seen in one channel. It makes one storage-service call for
 * all the ids, then deletes the matching local rows in one transaction and clears the channel's
 * cached seen list.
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
    public class SetVideosAsNotSeenQuery : StandardWriteQueryBase<List<SeenVideo>>
    {
        private readonly string _channelId;
        private readonly List<string> _videoIds;

        protected override string UriSuffix
        {
            get { return "unused"; }
        }

        public SetVideosAsNotSeenQuery(List<string> videoIds, string channelId)
        {
            _channelId = channelId;
            _videoIds = videoIds;
        }

        protected override async Task<List<SeenVideo>> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            var user = await new GetUserInfoQuery().ExecuteAsync().ConfigureAwait(false);
            await VideoWatchedStorageService.SetVideosAsNotSeenAsync(user.Id, _videoIds, _channelId).ConfigureAwait(false);

            // The returned records are built from the requested ids, not read back from the store,
            // so ids with no stored row still appear in the result.
            var toReturn = _videoIds
                .Select(id => new SeenVideo { ChannelId = _channelId, Id = id })
                .ToList();

            await StandardQueryBase.DbConnectionAsync.RunInTransactionAsync(con =>
            {
                foreach (var video in toReturn)
                    con.Delete(video);
            }).ConfigureAwait(false);

            new GetSeenVideosForChannelQuery(_channelId).ClearMemoryCacheForQuery();

            return toReturn;
        }
    }
}
