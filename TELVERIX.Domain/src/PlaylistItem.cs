/*
 * Links a playlist to a video by their ids, and its text form shows the playlist id and the item's
 * own Id.
 */
namespace TELVERIX.Domain
{
    public class PlaylistItem : IdModel
    {
        public string PlaylistId { get; set; }

        public string VideoId { get; set; }

        public override string ToString()
        {
            return "[PlaylistItem] " + this.PlaylistId + "/" + this.Id;
        }
    }
}
