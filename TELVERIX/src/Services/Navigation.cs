/*
 * Two small value types that carry an id and a display title, so a navigation target can be passed
 * as a single argument.
 */
namespace TELVERIX.Services
{
    public struct NavigateToVideoParam
    {
        public NavigateToVideoParam(string videoId, string title)
        {
            Title = title;
            VideoId = videoId;
        }

        public string Title { get; set; }
        public string VideoId { get; set; }
    }

    public struct NavigateToChannelParam
    {
        public NavigateToChannelParam(string channelId, string title)
        {
            Title = title;
            ChannelId = channelId;
        }

        public string Title { get; set; }
        public string ChannelId { get; set; }
    }
}
