/*
 * Holds a subscription's title and description together with its total and new item counts and its
 * channel identifier.
 */
namespace TELVERIX.Domain
{
    public class Subscription : BasicModelBase
    {
        public long TotalItemCount { get; set; }

        public long NewItemCount { get; set; }

        public string ChannelId { get; set; }

        public override string ToString()
        {
            return "[Subscription]" + this.Title + " - " + this.Description;
        }
    }
}
