/*
 * Removes a playlist item by sending a DELETE with its id, then deletes the matching local row and
 * clears the cached item list of the owning playlist. The playlistId is used only for that cache
 * clearing.
 */
namespace TELVERIX.DataAccess {
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Domain;
    using Infra;

    public class DeletePlaylistItemQuery : StandardWriteQueryBase<OperationResult> {
                              // id du video dans la playlist
        private readonly string _playlistItemId;
        private readonly string _playlistId;
        protected override string UriSuffix => "playlistItems";

        public DeletePlaylistItemQuery(string playlistItemId, string playlistId){
            _playlistItemId = playlistItemId;
            _playlistId = playlistId;
            GetParameters.Add("id",playlistItemId);
        }

        /// <summary>
        /// A 404 means the item no longer exists remotely, so the local row is deleted instead of
        /// handing the response to the base handling. Any other failure goes to the base.
        /// </summary>
        protected override Task ManageNonSuccessStatusCodeAsync(HttpResponseMessage response, string targetUri, string extraData = ""){
            if(response.StatusCode == HttpStatusCode.NotFound){
                return DeleteFromDbAsync();
            }
            return base.ManageNonSuccessStatusCodeAsync(response, targetUri, extraData);
        }

        protected async override Task<OperationResult> ExecuteRemoteAsync(CancellationToken cancellationToken){
            await ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
            await DeleteFromDbAsync().ConfigureAwait(false);
            new GetPlaylistItemItemsQuery(_playlistId).ClearMemoryCacheForQuery();
            return new OperationResult();
        }

        /// <summary>
        /// Deletes by primary key; if no row has that id, nothing is removed.
        /// </summary>
        private async Task DeleteFromDbAsync(){
            await DbConnectionAsync.RunInTransactionAsync(con => {
                con.Delete<PlaylistItem>(_playlistItemId);
            }).ConfigureAwait(false);
        }
    }
}
