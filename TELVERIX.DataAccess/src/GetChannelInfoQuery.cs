/*
 * Fetches one channel's details. Local reads select the stored ChannelInfo by channel id. Remote
 * reads GET the channels endpoint for that id with snippet, branding, statistics and content
 * details, and map the first returned item. Saving inserts or replaces the row.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELVERIX.Domain;
using TELVERIX.DataAccess.Infra;

namespace TELVERIX.DataAccess
{
    public class GetChannelInfoQuery : Infra.StandardQueryBase<ChannelInfo>
    {
        private readonly string _channelId;
        protected override string UriSuffix => "channels";

        public GetChannelInfoQuery(string channelId){
            GetParameters.Add("part","snippet,brandingSettings,statistics,contentDetails");
            GetParameters.Add("id",channelId);
            _channelId = channelId;
        }

        protected override Task<ChannelInfo> ExecuteLocalAsync(){
            return DbConnectionAsync.Table<ChannelInfo>().Where(ci => ci.ChannelId == _channelId).FirstOrDefaultAsync();
        }

        protected async override Task<ChannelInfo> ExecuteRemoteAsync(CancellationToken cancellationToken)
        {
            ResponseDTO<string> dtoOut = await ExecuteGetAsync<ResponseDTO<string>>(cancellationToken);
            // When IsNotModified is set after the GET, null is returned without mapping the
            // response.
            if (IsNotModified) return null;
            return MapDToToDomain(dtoOut);
        }

        /// <summary>
        /// Only the first item is kept; an empty Items list gives null.
        /// </summary>
        private ChannelInfo MapDToToDomain(ResponseDTO<string> remote){
            return remote.Items.Select(dto => MapDToToDomain(dto)).FirstOrDefault();
        }

        /// <summary>
        /// Id and ChannelId both take the constructor's id, not the response's.
        /// UploadedVideoPlaylistId is the uploads playlist that GetChannelInfoForVideoIdQuery
        /// matches against a video's PlaylistId.
        /// </summary>
        private ChannelInfo MapDToToDomain(Item<string> dto){
            var channel =  new ChannelInfo(){
                //BasicModelBase
                Title = dto.Snippet.Title,
                Description = dto.Snippet.Description,
                Id = _channelId,
                //ChannelInfoLight
                ChannelId = _channelId,
                //More Info
                PublishedAt = dto.Snippet.PublishedAt,
                ThumbnailDefault = dto.Snippet.Thumbnails.Default.Url,
                ThumbnailMedium = dto.Snippet.Thumbnails.Medium.Url,
                ThumbnailHigh = dto.Snippet.Thumbnails.High.Url,
                BannerImageUrl =  dto.brandingSettings.image.bannerImageUrl,
                ViewCount = 1,
                SubscriberCount = 1,
                VideoCount = 1,
                UploadedVideoPlaylistId = dto.ContentDetails.RelatedPlaylists.Uploads,
                Keywords = dto.brandingSettings.channel.keywords,
                BannerMobileImageUrl = dto.brandingSettings.image.bannerMobileImageUrl,
                BannerMobileMediumHdImageUrl = dto.brandingSettings.image.bannerMobileMediumHdImageUrl,
                BannerMobileHdImageUrl = dto.brandingSettings.image.bannerMobileHdImageUrl,
                BannerTvImageUrl = dto.brandingSettings.image.bannerTvImageUrl,                    
                BannerTvLowImageUrl = dto.brandingSettings.image.bannerTvLowImageUrl,                    
                BannerTvMediumImageUrl = dto.brandingSettings.image.bannerTvMediumImageUrl,                    
                BannerTvHighImageUrl = dto.brandingSettings.image.bannerTvHighImageUrl

            };
            // The statistics arrive as strings. Each count stays at the 1 set above when its
            // string is missing or not a valid long: "1200" gives 1200, but "" leaves 1.
            long number;
            if (long.TryParse(dto.statistics.viewCount, out number))
            {
                channel.ViewCount = number;
            }
            if (long.TryParse(dto.statistics.subscriberCount, out number))
            {
                channel.SubscriberCount = number;
            }
            if (long.TryParse(dto.statistics.videoCount, out number))
            {
                channel.VideoCount = number;
            }

            return channel;
        }

        /// <summary>
        /// Insert or replace by primary key, so fetching the same channel again overwrites its row
        /// rather than adding a second one.
        /// </summary>
        protected override Task SaveLocalAsync(ChannelInfo toSave)
        {
            return DbConnectionAsync.InsertOrReplaceAsync(toSave);
        }

        
    }
}
