/*
 * Manages HTTP ETags for remote queries in a separate etags.db SQLite database. A response's ETag
 * is stored under a key built from the query type and the URL, and later requests for that key
 * send it back as If-None-Match. The static constructor starts creating the table, and
 * EnsureEtagDbInitAsync returns that task for callers to await.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;

namespace TELVERIX.DataAccess.Infra
{
    public class HttpQueryBase : TELVERIX.DataAccess.Infra.StandardQueryBase
    {
        /// <summary>
        /// Static, so every query type shares this one connection and its etag rows.
        /// </summary>
        private static SQLiteAsyncConnection _etagSqLiteAsyncConnection;
        //here I gather the task that initializes the database in order to wait that it has finished
        private static readonly Task _InitTask;
        internal bool DisableEtagManagement { get; set; }

        static HttpQueryBase() {
            _InitTask = InitDbAsync();
        }

        internal static Task EnsureEtagDbInitAsync()
        {
            return _InitTask;
        }

        private static Task InitDbAsync()
        {
            //On recupere le Path de la BDD
            string dbPath = Path.Combine(DbPath, "etags.db");
            _etagSqLiteAsyncConnection = new SQLiteAsyncConnection(dbPath, true);
            return _etagSqLiteAsyncConnection.CreateTableAsync<EtagValue>(CreateFlags.ImplicitIndex | CreateFlags.ImplicitPK);
        }

        protected internal static Task ClearAsync()
        {
            return _etagSqLiteAsyncConnection.RunInTransactionAsync(c =>
            {
                c.DeleteAll<EtagValue>();
            });
        }

        /// <summary>
        /// Does nothing when management is disabled or there is no etag header. With several values
        /// only the first is kept, and it replaces any earlier etag for the same key.
        /// </summary>
        protected Task StoreEtagAsync(HttpResponseMessage response, string cacheKeyForUrl)
        {
            if (DisableEtagManagement || response.Headers == null) return Task.FromResult(true);
            IEnumerable<string> etags;
            string etag;
            if (response.Headers.TryGetValues("etag", out etags))
            {
                etag = etags.FirstOrDefault();
            }
            else return Task.FromResult(true);

            return _etagSqLiteAsyncConnection.RunInTransactionAsync(c =>
            {
                c.InsertOrReplace(new EtagValue { Etag = etag, Id = cacheKeyForUrl });
            });
        }

        /// <summary>
        /// Removes the stored etag for one key, so the next request goes out without If-None-Match.
        /// </summary>
        protected Task ClearEtagForUrlAsync(string cacheKeyForUrl)
        {
            if (DisableEtagManagement)
                return Task.FromResult(true);
            else
                return _etagSqLiteAsyncConnection.RunInTransactionAsync(c =>
                {
                    var existing = c.Table<EtagValue>().FirstOrDefault(e => e.Id == cacheKeyForUrl);
                    if (existing != null)
                    {
                        c.Delete<EtagValue>(cacheKeyForUrl);
                    }
                });
        }

        protected async Task SetEtagToHttpRequestAsync(string cacheKeyForUrl, HttpRequestMessage request)
        {
            if (DisableEtagManagement)
                return;

            var etagFetch = await  _etagSqLiteAsyncConnection.Table<EtagValue>().Where(e => e.Id == cacheKeyForUrl).FirstOrDefaultAsync();
            if (string.IsNullOrEmpty(etagFetch?.Etag)) return;
            // If-None-Match lets the server answer 304 Not Modified when the resource still has
            // this etag. Nothing is added when no etag is stored for the key.
            request.Headers.TryAddWithoutValidation("If-None-Match", etagFetch.Etag);
        }

        /// <summary>
        /// Deletes every etag whose key starts with the type's name, which covers the keys that
        /// GetCacheKeyForUrl builds for that type.
        /// </summary>
        public static Task ClearEtagsForQueryAsync<T>()
        {
            string typeName = typeof(T).Name;
            return _etagSqLiteAsyncConnection.RunInTransactionAsync(c =>
            {
                var entries = c.Table<EtagValue>().Where(e => e.Id.StartsWith(typeName));
                foreach (var etagValue in entries.ToList())
                {
                    c.Delete(etagValue);
                }
            });
        }

        /// <summary>
        /// Example: a GetSubscriptionsQuery URL becomes "GetSubscriptionsQuery_" plus the escaped
        /// Base64 of the URL, so each distinct URL keeps its own etag. Escaping turns the Base64
        /// characters +, / and = into percent codes.
        /// </summary>
        protected string GetCacheKeyForUrl(string formattedUrl)
        {
            string prefix = GetType().Name;
            string suffix = GetHashForString(formattedUrl);

            return prefix + "_" + System.Uri.EscapeDataString(suffix);
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes can be reversed and grows with the URL, at about four
        /// characters for every three bytes.
        /// </summary>
        private static string GetHashForString(string strMsg)
        {
            byte[] msgBytes = System.Text.Encoding.UTF8.GetBytes(strMsg);

            return System.Convert.ToBase64String(msgBytes);
        }
    }

    public class EtagValue
    {
        public string Etag { get; set; }

        [PrimaryKey, Indexed]
        public string Id { get; set; }
    }
}
