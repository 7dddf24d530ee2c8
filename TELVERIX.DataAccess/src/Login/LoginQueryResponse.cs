/*
 * Shape of the token reply. expires_in counts seconds, and created_at is overwritten locally with
 * UTC ticks.
 */
namespace TELVERIX.DataAccess.Login
{
    public class LoginQueryResponse
    {
        public string access_token { get; set; }

        public string token_type { get; set; }

        public int expires_in { get; set; }

        public string refresh_token { get; set; }

        public string scope { get; set; }
        public long created_at { get; set; }
    }
}
