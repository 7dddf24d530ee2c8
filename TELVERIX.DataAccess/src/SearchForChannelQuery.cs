/*
 * Searches channels by a term, one page of at most 50 at a time. Results never touch the local
 * store: ETag handling and persistent-cache writes are off, the local read returns null, and
 * saving does nothing. Each item maps to a ChannelInfoLight whose Id and ChannelId both take the
 * snippet's channel id. Each page also carries the next-page token and the total count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELVERIX.DataAccess.Infra;
using TELVERIX.Domain;

namespace TELVERIX.DataAccess
{
    /// <summary>
    /// https://developers.google.com/youtube/v3/docs/search/list
    /// </summary>
    public class SearchForChannelQuery : StandardQueryBase<SearchForChannelResultPage>
    {
        protected override string UriSuffix
        {
            get { return "search"; }
        }

        /// <summary>
        /// This value is sent as maxResults, so the request and any caller that reads it use the
        /// same size.
        /// </summary>
        public static int PageSize
        {
            get { return 50; }
        }

        public SearchForChannelQuery(string searchTerm, string pageToken = "")
        {
            // Search results are never written to the persistent cache, so a "not modified"
            // answer would have nothing to read back: no ETag is sent.
            DisableWriteToPersistentCache = true;
            DisableEtagManagement = true;

            GetParameters.Add("part", "snippet");
            GetParameters.Add("q", searchTerm);
            GetParameters.Add("maxResults", PageSize.ToString());
            GetParameters.Add("type", "channel");
            // To continue, callers pass the NextPageToken of the previous result page; the default
            // is empty.
            GetParameters[PageTokenParameterName] = pageToken;
        }

        protected override Task<SearchForChannelResultPage> ExecuteLocalAsync()
        {
            return null;
        }

        protected override async Task<SearchForChannelResultPage> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            var remote = await ExecuteGetAsync<ResponseDTO<ComplexIdDto>>(cancellationToken);

            if (IsNotModified)
                return null;

            return new SearchForChannelResultPage()
            {
                Results = MapDToToDomain(remote),
                NextPageToken = remote.NextPageToken,
                TotalNumberOfItems = remote.PageInfo.TotalResults
            };
        }

        private System.Collections.Generic.List<ChannelInfoLight> MapDToToDomain(ResponseDTO<ComplexIdDto> remote)
        {
            return remote.Items
                .Select(dto => MapDToToDomain(dto))
                .ToList();
        }

        /// <summary>
        /// Unlike the playlist item mapping, thumbnails are read without null checks here, so each
        /// item must carry all three sizes.
        /// </summary>
        private ChannelInfoLight MapDToToDomain(Item<ComplexIdDto> dto)
        {
            return new ChannelInfoLight()
            {
                Title = dto.Snippet.Title,
                Description = dto.Snippet.Description,
                Id = dto.Snippet.ChannelId,
                ChannelId = dto.Snippet.ChannelId,
                PublishedAt = dto.Snippet.PublishedAt,
                ThumbnailDefault = dto.Snippet.Thumbnails.Default.Url,
                ThumbnailMedium = dto.Snippet.Thumbnails.Medium.Url,
                ThumbnailHigh = dto.Snippet.Thumbnails.High.Url,
            };
        }

        protected override Task SaveLocalAsync(SearchForChannelResultPage toSave)
        {
            return Task.FromResult(true);
        }
    }

    public class SearchForChannelResultPage
    {
        public List<ChannelInfoLight> Results { get; set; }

        public string NextPageToken { get; set; }
        /// <summary>
        /// This is the total that the reply's page info reports, not the number of entries in
        /// Results.
        /// </summary>
        public long TotalNumberOfItems { get; set; }
    }
}
