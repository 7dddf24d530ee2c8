/*
 * Renews the shared access token with the stored refresh token by posting a form to the
 * oauth2/v4/token path under ServerRoot. A static TaskCompletionSource marks a refresh in
 * progress: ExecuteAsync creates it and completes and clears it however the refresh ends, while
 * GetRefreshTokenPendingTaskAsync hands its task to requests that must wait. The query needs no
 * connected user, so it never waits on its own refresh.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TELVERIX.DataAccess.Infra;

namespace TELVERIX.DataAccess.Login
{
    public class RefreshTokenQuery : RemoteQueryBase
    {
        static TaskCompletionSource<bool> _refreshTokenQueryTcs;
        static readonly object _Locker = new object();

        protected override string BaseUrl { get { return ServerRoot + "oauth2/v4/token"; } }

        protected override string UriSuffix { get { return ""; } }

        public RefreshTokenQuery()
        {
            NeedAConnectedUser = false;
        }

        /// <summary>
        /// For queries without a user this returns a completed task. Otherwise it starts a refresh
        /// when the token has expired, without awaiting it, and returns the running refresh's task,
        /// or a completed task when none is running.
        /// </summary>
        internal static Task GetRefreshTokenPendingTaskAsync(bool needAConnectedUser)
        {
            if (!needAConnectedUser)
                return Task.FromResult(true);

            if (LoginQuery.IsTokenExpired(null))
            {
                var refreshQuery = new RefreshTokenQuery();
                // ExecuteAsync sets the source before its first await, so a refresh started here
                // is already visible to the read below.
                refreshQuery.ExecuteAsync();
            }
            lock (_Locker)
                return _refreshTokenQueryTcs?.Task ?? Task.FromResult(true);
        }

        public async Task ExecuteAsync()
        {
            lock (_Locker)
            {
                // A refresh is already running, so this call adds nothing and returns at once,
                // leaving the running refresh's source to that refresh.
                if (_refreshTokenQueryTcs != null)
                    return;
                _refreshTokenQueryTcs = new TaskCompletionSource<bool>();
            }
            try
            {
                GetParameters.Add("client_id", ClientId);
                GetParameters.Add("client_secret", ClientSecret);
                GetParameters.Add("grant_type", "refresh_token");
                // AccessTokenInfo must already hold a refresh token from an earlier login.
                GetParameters.Add("refresh_token", AccessTokenInfo.refresh_token);

                // A null param makes ExecutePostAsync send the pairs above form-encoded; true
                // skips the refresh wait.
                var accessInfo = await ExecutePostAsync<LoginQueryResponse, LoginQuery.LoginQueryParameter>(null, true).ConfigureAwait(false);
                if (string.IsNullOrEmpty(accessInfo.access_token))
                    throw new AuthentException();

                // The shared object is updated in place, so later requests pick up the new token;
                // the refresh token itself is kept.
                AccessTokenInfo.access_token = accessInfo.access_token;
                AccessTokenInfo.created_at = DateTime.UtcNow.Ticks;
                AccessTokenInfo.expires_in = accessInfo.expires_in;

                SaveAccesInfoToRoamingSettings(AccessTokenInfo);
            }
            catch (Exception)
            {
                lock (_Locker)
                {
                    // The source is completed on failure too, so waiting requests go on with the
                    // old token before the error is rethrown; finally then finds the field already
                    // null and does nothing.
                    _refreshTokenQueryTcs?.TrySetResult(true);
                    _refreshTokenQueryTcs = null;
                }
                throw;
            }
            finally
            {
                lock (_Locker)
                {
                    _refreshTokenQueryTcs?.TrySetResult(true);
                    _refreshTokenQueryTcs = null;
                }
            }
        }

        public class RefreshTokenQueryParameter
        {
            public string refresh_token { get; set; }
            public string client_id { get; set; }
            public string client_secret { get; set; }
            public string grant_type { get; set; }
            public string redirect_uri { get; set; }
        }
    }
}
