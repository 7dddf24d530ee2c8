/*
 * Keeps an Id-keyed record tied to a channel through ChannelId.
 */
namespace TELVERIX.Domain
{
    public class SeenVideo : IdModel
    {
        public string ChannelId { get; set; }
    }
}
