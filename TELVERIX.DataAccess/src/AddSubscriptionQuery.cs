using System.Net.Http;

namespace TELVERIX.DataAccess {
    using System.Threading;
    using System.Threading.Tasks;
    using Domain;
    using Infra;
    using Subscriptions;

   
   /// <summary>
   /// Posts a subscription to the given channel, stores the created row locally and drops the
   /// cached subscription list.
   /// </summary>
   public class AddSubscriptionQuery : StandardWriteQueryBase<Subscription>
   {
        protected override string UriSuffix => "subscriptions";
        private readonly string _channelId;
        
        public AddSubscriptionQuery(string channelId){
            base.GetParameters.Add("part","snippet,contentDetails");
            _channelId = channelId;
        }
        
        /// <summary>
        /// The channel id is sent both in the snippet and in the resourceId, with the kind set to a
        /// channel.
        /// </summary>
        protected async override Task<Subscription> ExecuteRemoteAsync(CancellationToken cancellationToken){
           //this is our Json dtoIn
           SubscriptionCreationDTO dtoIn = new SubscriptionCreationDTO(){
                 snippet = new Snippet(){
                      ChannelId = _channelId,
                      ResourceId = new ResourceId(){
                            ChannelId = _channelId,
                            Kind = "youtube#channel"
                            }
                      }
                 };

            //this is the json dtoOut
          Infra.Item<string> dtoOut = await ExecutePostAsync<Infra.Item<string>,SubscriptionCreationDTO>(dtoIn,false);
          //we transform the dtoOut here
          Subscription subToPersist = GetSubscriptionsQuery.MapDToToDomain(dtoOut);
          //we save the dtoOut here
          await DbConnectionAsync.InsertAsync(subToPersist).ConfigureAwait(false);
          // Cache-invalidating-: because we add a new sub here, we need them obv next time we query
          new GetSubscriptionsQuery().ClearMemoryCacheForQuery();
          // The in-memory subscription cache is cleared after the insert, so the next
          // GetSubscriptionsQuery read does not return a list without the new subscription.
          return subToPersist;
        }
   }
}
