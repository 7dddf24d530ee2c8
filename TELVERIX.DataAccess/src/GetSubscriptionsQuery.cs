/*
 * Lists the user's subscriptions. Local reads return the whole Subscription table. Remote reads
 * GET the subscriptions endpoint for the current user with snippet and content details, asking for
 * up to 50 per response, and map each item. Saving swaps the table contents for the fetched list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;

namespace TELVERIX.DataAccess
{
    public class GetSubscriptionsQuery : Infra.StandardQueryBase<List<Subscription>>
    {
        protected override string UriSuffix { get { return "subscriptions"; } }

        public GetSubscriptionsQuery()
        {
            GetParameters.Add("part", "snippet,contentDetails");
            GetParameters.Add("mine", "true");
            GetParameters.Add("maxResults", "50");
        }

        protected override Task<List<Subscription>> ExecuteLocalAsync()
        {
            return DbConnectionAsync.Table<Subscription>().ToListAsync();
        }

        protected async override Task<List<Subscription>> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            ResponseDTO<string> remote = await ExecuteGetAsync<ResponseDTO<string>>(cancellationToken);
            // Returns null instead of a list when IsNotModified is set after the GET.
            if (IsNotModified) return null;
            return MapDToToDomain(remote);
        }

        private List<Subscription> MapDToToDomain(ResponseDTO<string> remote)
        {
            return remote.Items.Select(dto => MapDToToDomain(dto)).ToList();
        }

        /// <summary>
        /// AddSubscriptionQuery also uses this to map its POST response. Id is the subscription's
        /// own id, while ChannelId is the subscribed channel taken from ResourceId;
        /// CreateInfoOnHomeQuery matches seen videos on ChannelId.
        /// </summary>
        internal static Subscription MapDToToDomain(Item<string> dto)
        {
            
                return new Subscription
                {
                    // BasicModelBase
                    Title = dto.Snippet.Title,
                    Description =  dto.Snippet.Description,
                    Id = dto.Id,
                    PublishedAt = dto.Snippet.PublishedAt,
                    ThumbnailDefault = dto.Snippet.Thumbnails.Default.Url, 
                    ThumbnailMedium = dto.Snippet.Thumbnails.Medium.Url, 
                    ThumbnailHigh = dto.Snippet.Thumbnails.High.Url,
                    // class Subscription
                    NewItemCount = dto.ContentDetails.NewItemCount,
                    TotalItemCount = dto.ContentDetails.TotalItemCount,
                    ChannelId = dto.Snippet.ResourceId.ChannelId
                };
        }

        /// <summary>
        /// Deletes and reinserts in one transaction, so subscriptions missing from the fetched list
        /// disappear locally, and a failure part way leaves the old rows.
        /// </summary>
        protected override Task SaveLocalAsync(List<Subscription> toSave)
        {
            return DbConnectionAsync.RunInTransactionAsync(con =>
            {
                con.DeleteAll<Subscription>();
                con.InsertAll(toSave, false);
            });
        }
    }
}
