/*
 * Rebuilds the home-screen summary. It loads the subscriptions and all seen videos, derives one
 * InfoOnHome per subscription, then replaces the stored InfoOnHome table with the new set and
 * returns it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;
using SQLite;

namespace TELVERIX.DataAccess
{
    public class CreateInfoOnHomeQuery : StandardQueryBase
    {
        public async Task<List<InfoOnHome>> ExecuteAsync(){
            List<Subscription> subscriptions = await new GetSubscriptionsQuery().ExecuteAsync().ConfigureAwait(false);
            List<SeenVideo> allSeenVideos = await new GetAllSeenVideoQuery().ExecuteAsync().ConfigureAwait(false);
            var created = await Task.WhenAll(subscriptions.Select((s)=> CreateForSubscriptionAsync(s,allSeenVideos)));

            // Delete and insert share one transaction, so readers see either the old set or the
            // new one. With no subscriptions the table ends empty.
            await DbConnectionAsync.RunInTransactionAsync(con =>
            {
                con.DeleteAll<InfoOnHome>();
                con.InsertAll(created, false);
            });
            return created.ToList();
        }

        private Task<InfoOnHome> CreateForSubscriptionAsync(Subscription s, List<SeenVideo> seenVideosIds){
            // Example: TotalItemCount 40 with 12 seen videos of this channel gives 12 watched and
            // 28 left. A seen count above the total gives a negative number left.
            int videoAlreadySeen = seenVideosIds.Count(v=>v.ChannelId == s.ChannelId);
            
            return Task.FromResult(new InfoOnHome(){
                Id = s.ChannelId,
                ImagePosterUrl = s.ThumbnailHigh,
                VideoAlreadyWatched = videoAlreadySeen,
                VideoLeftToWatch = s.TotalItemCount - videoAlreadySeen,
                Title = s.Title,
            });
        }
    }
}
