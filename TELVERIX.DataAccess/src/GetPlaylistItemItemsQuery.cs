/*
 * Loads the videos of one playlist. The local read filters stored rows by playlist id, and the
 * remote read fetches only items published after the newest stored one. The remote path pages
 * through results 50 at a time and follows each next-page token until it is empty or the service
 * reports not modified. It keeps only video entries, tags each with the playlist id, and then adds
 * the stored videos it did not fetch. Saving inserts or replaces each result in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Domain;

namespace TELVERIX.DataAccess
{
    public class GetPlaylistItemItemsQuery : StandardQueryBase<List<Video>>
    {
        private readonly string _playlistId;
        /// <summary>
        /// The pattern has a three-digit fraction and the K offset and is used with the invariant
        /// culture, so the publishedAfter value does not depend on the device locale. K writes Z
        /// for a UTC value or a numeric offset for a local one.
        /// </summary>
        private const string Rfc3339DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffK";

        protected override string UriSuffix
        {
            get { return "playlistItems"; }
        }

        public GetPlaylistItemItemsQuery(string playlistId)
        {
            GetParameters.Add("part", "snippet");
            GetParameters.Add("playlistId", playlistId);
            GetParameters.Add("maxResults", "50");

            _playlistId = playlistId;
        }

        protected override Task<List<Video>> ExecuteLocalAsync()
        {
            return StandardQueryBase.DbConnectionAsync.Table<Video>()
                .Where(pi => pi.PlaylistId == _playlistId)
                .ToListAsync();
        }

        protected override async Task<List<Video>> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            List<Video> toReturn = null;

            //we ask only for video that are new since the last one we found
            var latestPi = await StandardQueryBase.DbConnectionAsync.Table<Video>()
                .Where(pi => pi.PlaylistId == _playlistId)
                .OrderByDescending(v => v.PublishedAt)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            // With no stored video for this playlist the filter is left out and the whole playlist
            // is requested.
            if (latestPi != null)
                GetParameters.Add("publishedAfter", latestPi.PublishedAt.ToString(Rfc3339DateTimeFormat, CultureInfo.InvariantCulture));

            // This seed is non-empty so the loop runs at least once; after that each page supplies
            // the next token.
            var nextPageToken = "start";
            while (!string.IsNullOrEmpty(nextPageToken))
            {
                var remote = await ExecuteGetAsync<ResponseDTO<string>>(cancellationToken);

                // A not-modified reply ends the loop. If it comes on the first page, toReturn
                // stays null, which SaveLocalAsync treats as nothing to save.
                if (IsNotModified)
                    break;

                if (toReturn == null)
                {
                    toReturn = MapDToToDomain(remote);
                }
                else
                {
                    toReturn.AddRange(MapDToToDomain(remote));
                }

                nextPageToken = remote.NextPageToken;
                // Writing the token back into the query parameters makes the next ExecuteGetAsync
                // fetch the following page.
                GetParameters[PageTokenParameterName] = nextPageToken;
            }

            // The new videos come with those already stored, so callers get the whole playlist.
            if (toReturn != null && latestPi != null)
                toReturn.AddRange((await ExecuteLocalAsync().ConfigureAwait(false)).Where(v => toReturn.All(n => n.Id != v.Id)));

            return toReturn;
        }

        private List<Video> MapDToToDomain(ResponseDTO<string> remote)
        {
            // Drops entries whose snippet or resource id is missing or whose kind is not a video,
            // because the video id is read from the resource id.
            return remote.Items
                .Where(it => it.Snippet?.ResourceId?.Kind == "youtube#video")
                .Select(dto => MapDToToDomain(dto))
                .ToList();
        }

        private Video MapDToToDomain(Item<string> dto)
        {
            return new Video()
            {
                Title = dto.Snippet.Title,
                Description = dto.Snippet.Description,
                Id = dto.Snippet.ResourceId.VideoId,
                PublishedAt = dto.Snippet.PublishedAt,
                ThumbnailDefault = dto.Snippet.Thumbnails?.Default?.Url,
                ThumbnailMedium = dto.Snippet.Thumbnails?.Medium?.Url,
                ThumbnailHigh = dto.Snippet.Thumbnails?.High?.Url,
                ChannelTitle = dto.Snippet.ChannelTitle,
                PlaylistId = _playlistId
            };
        }

        protected override Task SaveLocalAsync(List<Video> toSave)
        {
            if (toSave == null)
                return Task.FromResult(true);

            // All rows are written in one transaction. Rows already stored for the playlist are
            // never deleted here.
            return StandardQueryBase.DbConnectionAsync.RunInTransactionAsync(con =>
            {
                foreach (var video in toSave)
                    con.InsertOrReplace(video);
            });
        }
    }
}
