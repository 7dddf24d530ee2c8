/*
 * Adds a channel identifier to the inherited title and description model.
 */
namespace TELVERIX.Domain
{
    public class ChannelInfoLight : BasicModelBase
    {
        public string ChannelId { get; set; }

        public override string ToString()
        {
            return "[ChannelInfoLight]" + this.Title + " - " + this.Description;
        }
    }
}
