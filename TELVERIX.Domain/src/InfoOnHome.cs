/*
 * Holds one home-screen entry's watch progress, last action time, poster URL and title.
 */
namespace TELVERIX.Domain
{
    using SQLite;
    using System;

    public class InfoOnHome
    {
        public string Id { get; set; }

        public long VideoLeftToWatch { get; set; }

        public long VideoAlreadyWatched { get; set; }

        /// <summary>
        /// Ignore keeps both checks out of the SQLite table. With 0 videos left and 3 watched,
        /// IsFullySeen and IsStarted are both true.
        /// </summary>
        [Ignore]
        public bool IsFullySeen { get { return this.VideoLeftToWatch <= 0; } }

        public DateTime LastActionTime { get; set; }

        public string ImagePosterUrl { get; set; }

        public string Title { get; set; }

        [Ignore]
        public bool IsStarted { get { return (this.VideoLeftToWatch >= 0) && (this.VideoAlreadyWatched > 0); } }
    }
}
