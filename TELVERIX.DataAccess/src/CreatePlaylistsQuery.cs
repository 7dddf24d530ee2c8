/*
 * Creates a playlist with the given title on the remote service and then brings the local store
 * into line. The POST reply is mapped to a domain Playlist and inserted into the local database.
 * The in-memory cache of the playlist list query is then cleared, so the next list read shows the
 * new playlist.
 */
using System.Threading;
using System.Threading.Tasks;
using TELVERIX.DataAccess.Infra;
using TELVERIX.DataAccess.Playlists;
using TELVERIX.Domain;

namespace TELVERIX.DataAccess
{
    public class CreatePlaylistsQuery : StandardWriteQueryBase<Playlist>
    {
        private readonly string _title;

        protected override string UriSuffix
        {
            get { return "playlists"; }
        }

        public CreatePlaylistsQuery(string title)
        {
            // The mapping below reads the title from the reply's snippet, so the snippet part is
            // requested.
            GetParameters.Add("part", "snippet");

            _title = title;
        }

        protected override async Task<Playlist> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            var dtoToPost = new PlayListCreationDTO()
            {
                snippet = new Playlists.Snippet()
                {
                    title = _title
                }
            };

            var playlist = MapDToToDomain(await ExecutePostAsync<Item<string>, PlayListCreationDTO>(dtoToPost, false));

            await StandardQueryBase.DbConnectionAsync.InsertAsync(playlist).ConfigureAwait(false);
            new GetPlaylistsQuery().ClearMemoryCacheForQuery();

            return playlist;
        }

        private Playlist MapDToToDomain(Item<string> dto)
        {
            return new Playlist()
            {
                Title = dto.Snippet.Title,
                Id = dto.Id
            };
        }
    }
}
