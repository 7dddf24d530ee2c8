/*
 * Base for queries that call a remote JSON API over HTTP and turn the answers into typed objects.
 * A subclass supplies UriSuffix and fills GetParameters, and GetFormattedUrl joins BaseUrl, the
 * suffix and the escaped parameters. The Execute methods wait for any pending token refresh, build
 * a fresh HttpClient with a bearer token, send the request, and hand error codes to
 * ManageNonSuccessStatusCodeAsync. GET requests add ETag handling through HttpQueryBase, so a 304
 * answer yields null with IsNotModified set. Static state is shared by every instance: the current
 * token, the client credentials, and a gate that holds later GETs until the first GET has its
 * response.
 */
using Newtonsoft.Json;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using TELVERIX.DataAccess.Login;

namespace TELVERIX.DataAccess.Infra
{
    public abstract partial class RemoteQueryBase : HttpQueryBase
    {
        /// <summary>
        /// Static, so one handler list serves every query; it is raised with a null sender and
        /// EventArgs.Empty.
        /// </summary>
        public static event EventHandler AuthorizationLost;

        public static void RaiseAuthorizationLost()
        {
            AuthorizationLost?.Invoke(null, EventArgs.Empty);
        }
    }
}
namespace TELVERIX.DataAccess.Infra
{
    public abstract partial class RemoteQueryBase : HttpQueryBase
    {
        public const string PageTokenParameterName = "pageToken";
        /// <summary>
        /// Created by the first ExecuteGetAsync of the process and completed once that call has
        /// response headers or has ended; it is never reset here, so after that every later GET
        /// passes straight through.
        /// </summary>
        static TaskCompletionSource<bool> _FirstRequestHttpClientAsyncLock;
        /// <summary>
        /// Empty until SetAppValues in StandardQueryBase sets a non-empty value; RefreshTokenQuery
        /// posts these two as client_id and client_secret.
        /// </summary>
        internal static string ClientId = "";
        internal static string ClientSecret = "";

        /// <summary>
        /// Settings key under which SaveAccesInfoToRoamingSettings stores the token info as JSON.
        /// </summary>
        protected const string AccessTokenCachedKey = "AccessTokenCachedKey";

        /// <summary>
        /// Parsed DateTime values are converted to UTC.
        /// </summary>
        static readonly JsonSerializerSettings _JsonSerializerSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        };
        /// <summary>
        /// Guards the creation of _FirstRequestHttpClientAsyncLock, so exactly one GET becomes the
        /// first.
        /// </summary>
        static readonly Object _Locker = new object();
        static int _howMuchCreated = 0;

        /// <summary>
        /// Path after BaseUrl; a leading slash is dropped before joining, so "/videos" and "videos"
        /// give the same URL.
        /// </summary>
        protected abstract string UriSuffix { get; }
        protected bool DumpAnswer { get; set; }

        #region URL Management
        /// <summary>
        /// Plain concatenation, so ServerRoot must end with a slash for the joined URL to be valid.
        /// </summary>
        protected virtual string BaseUrl { get { return ServerRoot + "youtube/v3/"; } }

        /// <summary>
        /// Root of Google's API servers, from the ServerRoot setting when one is stored.
        /// </summary>
        protected static string ServerRoot => CrossSettings.Current.GetValueOrDefault("ServerRoot", "https://www.googleapis.com/");

        /// <summary>
        /// Shared by every query: CreateHttpClientAsync reads its access_token, and
        /// RefreshTokenQuery updates the same object in place.
        /// </summary>
        protected static LoginQueryResponse AccessTokenInfo { get; set; }
        protected static void SaveAccesInfoToRoamingSettings(LoginQueryResponse accessInfo)
        {
            var asString = JsonConvert.SerializeObject(accessInfo);
            // Nothing is stored when access_token is empty, so a failed login never replaces a
            // saved token with a blank one.
            if (string.IsNullOrEmpty(asString) || string.IsNullOrEmpty(accessInfo.access_token))
                return;
            CrossSettings.Current.AddOrUpdateValue(AccessTokenCachedKey, asString);
        }

        /// <summary>
        /// Query pairs for the URL, or for a form body; GenerateGetParameterSuffix escapes the
        /// values but uses the keys as given. The constructor adds prettyPrint=false, so the list
        /// starts non-empty.
        /// </summary>
        public Dictionary<string, string> GetParameters { get; }
        #endregion

        #region Response Management
        /// <summary>
        /// Set by ExecuteGetAsync on a 304 answer; nothing in this class sets it back to false, so
        /// a reused instance keeps it.
        /// </summary>
        public bool IsNotModified { get; protected set; }
        #endregion

        /// <summary>
        /// True by default; when false, no token refresh is awaited and no Authorization header is
        /// sent.
        /// </summary>
        protected bool NeedAConnectedUser { get; set; }

        #region C'tor
        protected RemoteQueryBase()
        {
            GetParameters = new Dictionary<string, string>();
            NeedAConnectedUser = true;
            GetParameters.Add("prettyPrint", "false");
        }
        #endregion

        protected async Task<HttpClient> GetHttpClientAsync()
        {
            return await CreateHttpClientAsync(NeedAConnectedUser).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a new HttpClient for each request, with gzip and deflate decoding, a 20-second
        /// timeout and an Accept header for JSON.
        /// </summary>
        internal static async Task<HttpClient> CreateHttpClientAsync(bool needAConnectedUser)
        {
            var httpClienthandler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            };
            var httpClient = new HttpClient(httpClienthandler)
            {
                Timeout = TimeSpan.FromSeconds(20),
            };
            httpClient.DefaultRequestHeaders.Accept.ParseAdd("application/json");
            
            if (needAConnectedUser)
            {
                var token = AccessTokenInfo?.access_token;
                // With no token yet, it waits 200 ms and reads again; if there is still none, it
                // calls LoginQuery.TryConnectOffline(true) and returns the client without an
                // Authorization header.
                if (token == null)
                    await Task.Delay(200);
                token = AccessTokenInfo?.access_token;
                if (token == null)
                    LoginQuery.TryConnectOffline(true);

                if (token != null)
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            return httpClient;
        }
        #region Request Management

        /// <summary>
        /// Posts to the query URL and returns the body as T. With a non-null param the body is
        /// param as JSON with null members left out; otherwise the GetParameters pairs are sent
        /// form-encoded in the body as well as in the URL.
        /// </summary>
        protected async Task<T> ExecutePostAsync<T, TParam>(TParam param, bool doNotWaitForToken = false)
            where T : class
        {
            // RefreshTokenQuery passes true when it posts the refresh itself.
            var needRefreshWithToken = !doNotWaitForToken;
            var uriSuffix = UriSuffix;
            if (UriSuffix.StartsWith("/"))
            {
                uriSuffix = UriSuffix.Remove(0, 1);
            }
            // Example: BaseUrl ending in "v3/", UriSuffix "/videos" and only prettyPrint give
            // "…v3/videos?prettyPrint=false".
            var targetUri = BaseUrl + uriSuffix + GenerateGetParameterSuffix();
            StringContent content;
            if (param != null)
            {
                var stringParam = JsonConvert.SerializeObject(param, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                content = new StringContent(stringParam);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
            }
            else
            {
                // true leaves out the leading "?", giving for example
                // "client_id=a&grant_type=refresh_token" as the form body.
                var formParam = GenerateGetParameterSuffix(true);
                content = new StringContent(formParam);
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
            }
            if (needRefreshWithToken)
                await RefreshTokenQuery.GetRefreshTokenPendingTaskAsync(NeedAConnectedUser).ConfigureAwait(false);
            // The client and the response are disposed when the method returns; each POST builds
            // its own client.
            using var httpClient = await GetHttpClientAsync().ConfigureAwait(false);
            using var response = await httpClient.PostAsync(new Uri(targetUri), content);
            var stringResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var extraInfo = "";
                // The logged request headers leave out Authorization, so the bearer token stays
                // out of the error text; any failure while building this text is ignored, so the
                // status handling below still runs.
                try
                {
                    var reqResult = string.Join(", ", httpClient.DefaultRequestHeaders
                        .Where(h => !string.Equals(h.Key, "Authorization", StringComparison.OrdinalIgnoreCase))
                        .Select(h => h.Key + ": " + string.Join(",", h.Value)));
                    var respResult = response.Headers.ToString();
                    extraInfo = $"Headers({reqResult}), RespHeaders({respResult}), Response({stringResponse})";
                }
                catch { }
                // For 401, 403 and 404 this throws its own exceptions; for any other error code
                // EnsureSuccessStatusCode throws HttpRequestException.
                await ManageNonSuccessStatusCodeAsync(response, targetUri, extraInfo).ConfigureAwait(false);
            }

            // For T = string the raw body is returned unparsed; the as-cast only satisfies the
            // generic type.
            if (typeof(T) == typeof(string))
            {
                return stringResponse as T; 
            }
            // Parsing runs on the thread pool, so a large body is not parsed on the caller's
            // thread.
            return await Task.Run(() => JsonConvert.DeserializeObject<T>(stringResponse, _JsonSerializerSettings)).ConfigureAwait(false);
        }

        protected Task<T> ExecuteGetAsync<T>()
            where T : class
        {
            return ExecuteGetAsync<T>(CancellationToken.None);
        }
        /// <summary>
        /// GETs the formatted URL, letting HttpQueryBase attach and later store the ETag under
        /// cacheKeyForUrl, and returns the parsed body, or null on a 304.
        /// </summary>
        protected async Task<T> ExecuteGetAsync<T>(CancellationToken cancelToken)
            where T : class
        {
            try
            {
                var isNotFirst = false;
                // Only the first GET of the process goes straight on; every other GET waits until
                // that first one has received response headers or has ended.
                lock (_Locker)
                {
                    if (_FirstRequestHttpClientAsyncLock == null)
                        _FirstRequestHttpClientAsyncLock = new TaskCompletionSource<bool>();
                    else
                        isNotFirst = true;
                }
                if (isNotFirst)
                {
                    await _FirstRequestHttpClientAsyncLock.Task.ConfigureAwait(false);
                }
                // Waits for a running token refresh, and starts one if the token has expired.
                await RefreshTokenQuery.GetRefreshTokenPendingTaskAsync(NeedAConnectedUser).ConfigureAwait(false);
                var targetUri = GetFormattedUrl();
                var cacheKeyForUrl = GetCacheKeyForUrl(targetUri);
                var messageToSend = new HttpRequestMessage(HttpMethod.Get, targetUri);
                await SetEtagToHttpRequestAsync(cacheKeyForUrl, messageToSend).ConfigureAwait(false);
                using (var httpClient = await GetHttpClientAsync().ConfigureAwait(false))
                {
                    // ResponseHeadersRead returns once the headers arrive, so a 304 is handled
                    // without reading a body.
                    var response = await httpClient.SendAsync(messageToSend, HttpCompletionOption.ResponseHeadersRead, cancelToken).ConfigureAwait(false);
                    //We have the first response, we realease the lock
                    _FirstRequestHttpClientAsyncLock.TrySetResult(true);
                    // The gate is already released at this point, so a cancelled first request
                    // does not hold other GETs back.
                    cancelToken.ThrowIfCancellationRequested();
                    if (!DisableEtagManagement && response.StatusCode == HttpStatusCode.NotModified)
                    {
                        // The null result carries no data; IsNotModified is what marks it as
                        // "unchanged".
                        IsNotModified = true;
                        return null;
                    }
                    var stringResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        await ManageNonSuccessStatusCodeAsync(response, targetUri).ConfigureAwait(false);
                    }

                    cancelToken.ThrowIfCancellationRequested();
                    var result = await Task.Run(() => JsonConvert.DeserializeObject<T>(stringResponse, _JsonSerializerSettings), cancelToken).ConfigureAwait(false);
                    // Stored only after parsing succeeded, so a body that fails to parse does not
                    // get its ETag saved.
                    await StoreEtagAsync(response, cacheKeyForUrl).ConfigureAwait(false);
                    return result;
                };
            }
            finally
            {
                // Completes the gate however the call ends, including exceptions before any
                // request was sent, so the GETs waiting on it are released.
                _FirstRequestHttpClientAsyncLock?.TrySetResult(true);
            }
        }

        /// <summary>
        /// DELETEs the formatted URL and returns the HTTP status code as an int, for example 204;
        /// error codes go to ManageNonSuccessStatusCodeAsync, which throws by default.
        /// </summary>
        protected async Task<int> ExecuteDeleteAsync(CancellationToken cancelToken)
        {
            var targetUri = GetFormattedUrl();
            await RefreshTokenQuery.GetRefreshTokenPendingTaskAsync(NeedAConnectedUser).ConfigureAwait(false);

            using var httpClient = await GetHttpClientAsync().ConfigureAwait(false);
            using var response = await httpClient.DeleteAsync(new Uri(targetUri), cancelToken).ConfigureAwait(false);
            cancelToken.ThrowIfCancellationRequested();
            if (!response.IsSuccessStatusCode)
            {
                var stringResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                await ManageNonSuccessStatusCodeAsync(response, targetUri).ConfigureAwait(false);
            }
            cancelToken.ThrowIfCancellationRequested();
            return (int)response.StatusCode;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Returns normally only for a success code: 401 and 403 raise AuthorizationLost,
        /// disconnect and throw NotAuthorizedException, 404 throws NotFoundException, and any other
        /// error code throws HttpRequestException from EnsureSuccessStatusCode.
        /// </summary>
        protected virtual Task ManageNonSuccessStatusCodeAsync(HttpResponseMessage response, string targetUri, string extraData = "")
        {
            //We raise the Canceled query as it is a way to logout user if he accessed with a revoked application / user
            var iCode = (int)response.StatusCode;
            if (iCode == 401 || iCode == 403)
            {
                // Tell the user they've been logged out / the access is not authorized.
                RaiseAuthorizationLost();
                LoginQuery.Disconnect();
                throw new NotAuthorizedException("NotAuthorizedByTrakt, Status code : " + iCode + " " + extraData);
            }
            if (iCode == 404)
            {
                // Tell the user the item they are looking for  cannot be found anymore.
                throw new NotFoundException();
            }
            response.EnsureSuccessStatusCode();
            return Task.FromResult(true);
        }

        #endregion

        /// <summary>
        /// Joins key=value pairs with "&amp;", escaping only the values, in dictionary order; for
        /// example prettyPrint=false and q="a b" give "?prettyPrint=false&amp;q=a%20b". With no
        /// pairs it returns an empty string, without the "?" as well.
        /// </summary>
        string GenerateGetParameterSuffix(bool doNotAddAskMArk = false)
        {
            if (!GetParameters.Any())
                return string.Empty;
            return (doNotAddAskMArk ? "" : "?") + string.Join("&", GetParameters.Select(kVp => kVp.Key + "=" + Uri.EscapeDataString(kVp.Value)));
        }

        /// <summary>
        /// A null UriSuffix adds nothing here, since concatenating null yields an empty string.
        /// </summary>
        protected string GetFormattedUrl()
        {
            var uriSuffix = UriSuffix;
            if (uriSuffix != null && uriSuffix.StartsWith("/"))
            {
                uriSuffix = uriSuffix.Remove(0, 1);
            }
            return BaseUrl + uriSuffix + GenerateGetParameterSuffix();
        }
    }
}
