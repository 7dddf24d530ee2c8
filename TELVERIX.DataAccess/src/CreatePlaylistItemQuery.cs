/*
 * Adds a video to a playlist remotely by POSTing a snippet that names the playlist and the video.
 * It maps the returned item to a PlaylistItem, inserts it locally and clears the cached read of
 * that playlist's items, so the next read includes it.
 */
namespace TELVERIX.DataAccess {
    using System.Threading;
    using System.Threading.Tasks;
    using Domain;
    using Infra;
    using PlaylistItems;

    public class CreatePlaylistItemQuery : StandardWriteQueryBase<PlaylistItem> {
        private readonly string _videoId;
        private readonly string _playlistId;
        protected override string UriSuffix => "playlistItems";
        
        public CreatePlaylistItemQuery(string videoId, string playlistId){
            GetParameters.Add("part","snippet");
            _videoId = videoId;
            _playlistId = playlistId;
        }

        protected async override Task<PlaylistItem> ExecuteRemoteAsync(CancellationToken cancellationToken){
             var dtoIn = new PlayListItemCreationDTO(){
                snippet = new PlaylistItems.Snippet(){
                    playlistId = _playlistId,
                    resourceId = new Resourceid(){
                        videoId = _videoId
                    }
                }
            };
            
            var dtoOut = await ExecutePostAsync<Infra.Item<string>,PlayListItemCreationDTO>(dtoIn,false);
            PlaylistItem playlistItem = MapDToToDomain(dtoOut, _playlistId);
            await DbConnectionAsync.InsertAsync(playlistItem).ConfigureAwait(false);
            // Without this, a GetPlaylistItemItemsQuery for the same playlist could still serve
            // its in-memory result without the new item.
            new GetPlaylistItemItemsQuery(_playlistId).ClearMemoryCacheForQuery();
            return playlistItem;
        }

        /// <summary>
        /// PlaylistId comes from the caller, not from the response; Id and VideoId come from the
        /// response.
        /// </summary>
        internal static PlaylistItem MapDToToDomain(Infra.Item<string> dto, string playlistId){
            return new PlaylistItem(){
                // As IDModel
                Id = dto.Id,
                // As PlayListItem
                PlaylistId = playlistId,
                VideoId = dto.Snippet.ResourceId.VideoId
            };
        }
    }
}
