/*
 * Plain classes that Newtonsoft.Json fills from list responses under the youtube/v3 path: a page
 * of items with paging tokens and a total count, where each item may carry a snippet, content
 * details, statistics and branding. Newtonsoft matches property names to JSON case-insensitively
 * by default, so the mixed casing here (Title, viewCount) binds the same way. Members missing from
 * a response stay null or zero.
 */
using System;

namespace TELVERIX.DataAccess.Infra
{
    abstract class BaseResponseDTO
    {
        public string Etag { get; set; }
        public string NextPageToken { get; set; }
        public string PrevPageToken { get; set; }
        public Pageinfo PageInfo { get; set; }
    }

    /// <summary>
    /// Id is read as TItemId, so one envelope serves responses whose id is a string and ones whose
    /// id is an object.
    /// </summary>
    class ResponseDTO<TItemId> : BaseResponseDTO
    {
        public Item<TItemId>[] Items { get; set; }
    }

    class Pageinfo
    {
        public long TotalResults { get; set; }
    }

    class Item<TItemId>
    {
        public string Kind { get; set; }
        public string Etag { get; set; }
        public TItemId Id { get; set; }
        public Snippet Snippet { get; set; }
        public ContentDetails ContentDetails { get; set; }
        public Statistics statistics { get; set; }
        public Brandingsettings brandingSettings { get; set; }
    }

    class ContentDetails
    {
        public long TotalItemCount { get; set; }
        public long NewItemCount { get; set; }
        public RelatedPlaylists RelatedPlaylists { get; set; }
    }

    class RelatedPlaylists
    {
        public string Uploads { get; set; }
    }

    class Snippet
    {
        /// <summary>
        /// Converted to UTC by the serializer settings that RemoteQueryBase parses with.
        /// </summary>
        public DateTime PublishedAt { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Given case-insensitive binding, these explicit names do not change matching; they fix
        /// the casing used when serializing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("resourceId")]
        public ResourceId ResourceId { get; set; }
        public string ChannelId { get; set; }
        public Thumbnails Thumbnails { get; set; }
        public string ChannelTitle { get; set; }
        public string LiveBroadcastContent { get; set; }
    }

    class ResourceId
    {
        [Newtonsoft.Json.JsonProperty("kind")]
        public string Kind { get; set; }
        [Newtonsoft.Json.JsonProperty("channelId")]
        public string ChannelId { get; set; }
        [Newtonsoft.Json.JsonProperty("videoId")]
        public string VideoId { get; set; }
    }


    class Thumbnails
    {
        public Thumbnail Default { get; set; }
        public Thumbnail Medium { get; set; }
        public Thumbnail High { get; set; }
    }

    class Thumbnail
    {
        public string Url { get; set; }
        /// <summary>
        /// Nullable, so a thumbnail without a size gives null rather than 0.
        /// </summary>
        public int? Width { get; set; }
        public int? Height { get; set; }
    }

    class Statistics
    {
        /// <summary>
        /// Kept as strings; any numeric use needs parsing first.
        /// </summary>
        public string viewCount { get; set; }
        public string subscriberCount { get; set; }
        public string videoCount { get; set; }
    }

    class Brandingsettings
    {
        public Channel channel { get; set; }
        public Image image { get; set; }
    }

    class Channel
    {
        public string title { get; set; }
        public string description { get; set; }
        public string keywords { get; set; }
    }

    class Image
    {
        public string bannerImageUrl { get; set; }
        public string bannerMobileImageUrl { get; set; }
        public string bannerMobileMediumHdImageUrl { get; set; }
        public string bannerMobileHdImageUrl { get; set; }
        public string bannerTvImageUrl { get; set; }
        public string bannerTvLowImageUrl { get; set; }
        public string bannerTvMediumImageUrl { get; set; }
        public string bannerTvHighImageUrl { get; set; }
    }


}
