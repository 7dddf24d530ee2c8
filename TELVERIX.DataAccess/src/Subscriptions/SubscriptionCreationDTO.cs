/*
 * Wraps a single Snippet value under the lowercase property name snippet.
 */
using TELVERIX.DataAccess.Infra;

namespace TELVERIX.DataAccess.Subscriptions
{
  class SubscriptionCreationDTO
  {
    public Snippet snippet { get; set; }
  }
}
