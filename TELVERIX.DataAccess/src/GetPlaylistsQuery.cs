/*
 * Lists the current user's playlists. The local read returns every stored Playlist. The remote
 * read fetches one page of at most 50 items, with a fields filter that trims the reply, and maps
 * each item to its id and title. Saving replaces the whole table in one transaction.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;
using System.Linq;

namespace TELVERIX.DataAccess
{
    /// <summary>
    /// https://developers.google.com/youtube/v3/docs/playlists/list
    /// </summary>
    public class GetPlaylistsQuery : StandardQueryBase<List<Playlist>>
    {
        protected override string UriSuffix
        {
            get { return "playlists"; }
        }

        public GetPlaylistsQuery()
        {
            GetParameters.Add("part", "snippet");
            GetParameters.Add("mine", "true");
            GetParameters.Add("maxResults", "50");
            // The filter keeps what the mapping reads, the item id and the snippet title, plus the
            // paging data.
            GetParameters.Add("fields", "items(id,kind,snippet(channelId,title)),kind,nextPageToken,pageInfo,prevPageToken,tokenPagination");
        }

        protected override Task<List<Playlist>> ExecuteLocalAsync()
        {
            return StandardQueryBase.DbConnectionAsync.Table<Playlist>().ToListAsync();
        }

        protected override async Task<List<Playlist>> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            var remote = await ExecuteGetAsync<ResponseDTO<string>>(cancellationToken);

            if (IsNotModified)
                return null;

            return MapDToToDomain(remote);
        }

        private List<Playlist> MapDToToDomain(ResponseDTO<string> remote)
        {
            return remote.Items
                .Select(dto => MapDToToDomain(dto))
                .ToList();
        }

        private Playlist MapDToToDomain(Item<string> dto)
        {
            return new Playlist()
            {
                Title = dto.Snippet.Title,
                Id = dto.Id
            };
        }

        protected override Task SaveLocalAsync(List<Playlist> toSave)
        {
            return StandardQueryBase.DbConnectionAsync.RunInTransactionAsync(con =>
            {
                // Deleting first means playlists no longer returned also go from the local table.
                // The transaction makes the delete and the insert succeed or fail together.
                con.DeleteAll<Playlist>();
                con.InsertAll(toSave);
            });
        }
    }
}
