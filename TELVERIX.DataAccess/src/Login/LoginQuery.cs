/*
 * Handles OAuth2 sign-in: it trades an authorization code for tokens, restores a cached token,
 * checks expiry and signs out. The cached token is JSON kept in CrossSettings under
 * AccessTokenCachedKey and mirrored in AccessTokenInfo. ExecuteAsync stamps each reply with its
 * creation time, which IsTokenExpired needs to work out expiry. Disconnect clears the stored
 * token, the in-memory copy and the last callback URL.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Settings;
using TELVERIX.DataAccess.Infra;

namespace TELVERIX.DataAccess.Login
{
    public class LoginQuery : RemoteQueryBase
    {
        private readonly string _code;
        private readonly string _callbackUrlUsed;

        protected override string BaseUrl
        {
            get { return ServerRoot + "oauth2/v4/token"; }
        }

        protected override string UriSuffix
        {
            get { return ""; }
        }

        public LoginQuery(string code, string callbackUrlUsed)
        {
            _code = code;
            _callbackUrlUsed = callbackUrlUsed;

            // The token exchange runs before anyone is signed in, so it must not require a
            // connected user.
            NeedAConnectedUser = false;
        }

        /// <summary>
        /// Restores a saved token without a network call. Returns false when nothing is stored or
        /// when either token is missing. Otherwise it sets AccessTokenInfo only when the token is
        /// unexpired or evenIfExpired is true, and returns that same outcome.
        /// </summary>
        public static bool TryConnectOffline(bool evenIfExpired)
        {
            var tokenInfoSerialized = CrossSettings.Current.GetValueOrDefault(AccessTokenCachedKey, string.Empty);

            if (string.IsNullOrEmpty(tokenInfoSerialized))
                return false;

            var token = JsonConvert.DeserializeObject<LoginQueryResponse>(tokenInfoSerialized);

            if (string.IsNullOrEmpty(token?.access_token) || string.IsNullOrEmpty(token.refresh_token))
                return false;

            var isTokenOk = evenIfExpired || !IsTokenExpired(token);

            if (isTokenOk)
                AccessTokenInfo = token;

            return isTokenOk;
        }

        /// <summary>
        /// With no argument it reads the stored token, and an empty setting counts as expired.
        /// </summary>
        internal static bool IsTokenExpired(LoginQueryResponse queryResponse = null)
        {
            if (queryResponse == null)
            {
                var tokenInfoSerialized = CrossSettings.Current.GetValueOrDefault(AccessTokenCachedKey, string.Empty);

                if (string.IsNullOrEmpty(tokenInfoSerialized))
                    return true;

                queryResponse = JsonConvert.DeserializeObject<LoginQueryResponse>(tokenInfoSerialized);
            }

            // created_at holds UtcNow ticks from ExecuteAsync. Example: with expires_in 3600 the
            // token expires one hour after creation but counts as expired from 55 minutes on, a
            // five-minute margin.
            var realExpiryDate = new DateTime(queryResponse.created_at).AddSeconds(queryResponse.expires_in);
            var now5MinuteBeforeExpiryTime = realExpiryDate.AddMinutes(-5);

            return now5MinuteBeforeExpiryTime <= DateTime.UtcNow;
        }

        internal static string LastUsedCallBackUrl
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault(nameof(LastUsedCallBackUrl), "");
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(nameof(LastUsedCallBackUrl), value);
            }
        }

        public async Task ExecuteAsync()
        {
            GetParameters.Add("client_id", ClientId);
            GetParameters.Add("client_secret", ClientSecret);
            GetParameters.Add("grant_type", "authorization_code");
            GetParameters.Add("redirect_uri", _callbackUrlUsed);
            GetParameters.Add("code", _code);

            var oldTokenInfoSerialized = CrossSettings.Current.GetValueOrDefault(AccessTokenCachedKey, string.Empty);

            LoginQueryResponse res = await ExecutePostAsync<LoginQueryResponse, LoginQueryParameter>(null, true).ConfigureAwait(false);

            // Set before anything else reads the reply, because IsTokenExpired derives the expiry
            // from this value.
            res.created_at = DateTime.UtcNow.Ticks;

            // A reply without an access token throws, so the callback URL and the token below are
            // stored only after a successful exchange.
            if (string.IsNullOrEmpty(res.access_token))
                throw new AuthentException();

            LastUsedCallBackUrl = _callbackUrlUsed;

            AccessTokenInfo = res;
            SaveAccesInfoToRoamingSettings(res);
        }

        public static void Disconnect()
        {
            CrossSettings.Current.AddOrUpdateValue(AccessTokenCachedKey, (string)null);
            AccessTokenInfo = null;
            LastUsedCallBackUrl = string.Empty;
        }

        public class LoginQueryParameter
        {
            public string code { get; set; }

            public string client_id { get; set; }

            public string client_secret { get; set; }

            public string grant_type { get; set; }

            public string redirect_uri { get; set; }
        }
    }
}
