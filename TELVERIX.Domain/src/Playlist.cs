/*
 * Stores a playlist title and builds or tests titles that use a fixed watched-videos prefix
 * followed by a channel id.
 */
namespace TELVERIX.Domain
{
    public class Playlist : IdModel
    {
        public string Title { get; set; }

        public override string ToString()
        {
            return "[Playlist] " + this.Title;
        }

        public static string TitleForChannelId(string channelId)
        {
            return "TELVERIX_WatchedVideos_" + channelId;
        }

        public bool IsForTELVERIX
        {
            get
            {
                return this.Title != null && this.Title.StartsWith("TELVERIX_WatchedVideos_");
            }
        }

        /// <summary>
        /// For channel "abc" the title is "TELVERIX_WatchedVideos_abc". The comparison here is
        /// exact, while IsForTELVERIX checks only the prefix.
        /// </summary>
        public bool IsForChannel(string channelId)
        {
            return this.Title == TitleForChannelId(channelId);
        }
    }
}
