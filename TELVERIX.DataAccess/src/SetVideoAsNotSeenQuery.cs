/*
 * Marks one video as not seen for the current user. It gets the user id through the user info
 * query, informs the watched-video storage service, and deletes the local SeenVideo row with the
 * matching video id. It then clears the channel's cached seen list so the next read reflects the
 * change. When no step throws it returns OperationResult.True.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Domain;

// ReSharper disable once CheckNamespace
namespace TELVERIX.DataAccess
{
    public class SetVideoAsNotSeenQuery : StandardWriteQueryBase<OperationResult>
    {
        private readonly string _channelId;
        private readonly string _videoId;

        protected override string UriSuffix
        {
            get { return "unused"; }
        }

        public SetVideoAsNotSeenQuery(string videoId, string channelId)
        {
            _channelId = channelId;
            _videoId = videoId;
        }

        protected override async Task<OperationResult> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            var user = await new GetUserInfoQuery().ExecuteAsync().ConfigureAwait(false);
            await VideoWatchedStorageService.SetVideoAsNotSeenAsync(user.Id, _videoId, _channelId).ConfigureAwait(false);

            var svToDelete = new SeenVideo { Id = _videoId };
            await StandardQueryBase.DbConnectionAsync.DeleteAsync(svToDelete).ConfigureAwait(false);

            new GetSeenVideosForChannelQuery(_channelId).ClearMemoryCacheForQuery();

            return OperationResult.True;
        }
    }
}
