namespace TELVERIX.Domain
{
    using SQLite;

    public class Video : BasicModelBase
    {
        public string ChannelTitle { get; set; }

        /// <summary>
        /// The playlist the video was read from, such as a channel's uploads playlist.
        /// </summary>
        public string PlaylistId { get; set; }

        /// <summary>
        /// Not stored; the video's watch address.
        /// </summary>
        [Ignore]
        public string Url { get { return "https://www.youtube.com/watch?v=" + this.Id; } }

        public override string ToString()
        {
            return "[Video]" + this.Title + " - " + this.Description;
        }
    }
}
