/*
 * Marks one video as seen. The storage service first records it for the user id taken from the
 * user info query. The SeenVideo row is then inserted or replaced locally and the channel's cached
 * seen list is cleared. Because of this order, no local row is written if the remote call throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Domain;

// ReSharper disable once CheckNamespace
namespace TELVERIX.DataAccess
{
    public class SetVideoAsSeenQuery : StandardWriteQueryBase<SeenVideo>
    {
        private readonly string _channelId;
        private readonly string _videoId;

        protected override string UriSuffix
        {
            get { return "unused"; }
        }

        public SetVideoAsSeenQuery(string videoId, string channelId)
        {
            _channelId = channelId;
            _videoId = videoId;
        }

        protected override async Task<SeenVideo> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            var user = await new GetUserInfoQuery().ExecuteAsync().ConfigureAwait(false);
            await VideoWatchedStorageService.SetVideoAsSeenAsync(user.Id, _videoId, _channelId).ConfigureAwait(false);

            var toReturn = new SeenVideo { ChannelId = _channelId, Id = _videoId };

            await StandardQueryBase.DbConnectionAsync.InsertOrReplaceAsync(toReturn).ConfigureAwait(false);

            new GetSeenVideosForChannelQuery(_channelId).ClearMemoryCacheForQuery();

            return toReturn;
        }
    }
}
