/*
 * Gets the ids of videos the current user has marked as seen in one channel. The remote path first
 * runs the user info query to get the user id. It then asks the watched-video storage service for
 * that user and channel, and wraps each returned id in a SeenVideo. The local read and the save
 * touch only this channel's rows: saving deletes them and inserts the new list in one transaction.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;

namespace TELVERIX.DataAccess
{
    public class GetSeenVideosForChannelQuery : StandardQueryBase<List<SeenVideo>>
    {
        private readonly string _channelId;
        protected override string UriSuffix
        {
            get { return "unused"; }
        }

        public GetSeenVideosForChannelQuery(string channelId)
        {
            GetParameters.Add("channelId", channelId);
            _channelId = channelId;
        }

        protected override async Task<List<SeenVideo>> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            var user = await new GetUserInfoQuery().ExecuteAsync().ConfigureAwait(false);

            return (await VideoWatchedStorageService.GetSeenVideoAsync(user.Id, _channelId).ConfigureAwait(false))
                .Select(v => new SeenVideo { Id = v, ChannelId = _channelId })
                .ToList();
        }

        protected override Task<List<SeenVideo>> ExecuteLocalAsync()
        {
            return StandardQueryBase.DbConnectionAsync.Table<SeenVideo>().Where(sv => sv.ChannelId == _channelId).ToListAsync();
        }

        protected override Task SaveLocalAsync(List<SeenVideo> toSave)
        {
            // A null result leaves the stored rows for the channel untouched.
            if (toSave == null)
                return Task.FromResult(true);

            return StandardQueryBase.DbConnectionAsync.RunInTransactionAsync(con =>
            {
                foreach (var video in con.Table<SeenVideo>().Where(pi => pi.ChannelId == _channelId).ToList())
                    con.Delete(video);

                con.InsertAll(toSave);
            });
        }
    }
}
