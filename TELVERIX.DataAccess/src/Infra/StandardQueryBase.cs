/*
 * Shared base for queries backed by a local SQLite cache and by per-type in-memory caches.
 * SetAppValues must run before the first database access: it stores the database folder in
 * settings, starts the one-time schema setup, and passes the client credentials to
 * RemoteQueryBase. The connection is created on first use from DbPath and IsDemoMode, and the demo
 * methods switch between the normal and demo files by closing it and clearing the field. The
 * in-memory caches map a query type name to a key/object dictionary, and InMemoryCaches itself is
 * the lock taken for every change to that map.
 */
using Plugin.Settings;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TELVERIX.AsyncHelpers;
using TELVERIX.DataAccess.Login;
using TELVERIX.Domain;
using TELVERIX.Helpers;

namespace TELVERIX.DataAccess.Infra
{
    public abstract partial class StandardQueryBase
    {
        protected static readonly Dictionary<string, AsyncLock> AsyncLocksMaps = new Dictionary<string, AsyncLock>();
        /// <summary>
        /// Keyed by Type.Name only, so two query types with the same name in different namespaces
        /// share one cache.
        /// </summary>
        protected static Dictionary<string, Dictionary<string, Object>> InMemoryCaches = new Dictionary<string, Dictionary<string, Object>>();
        /// <summary>
        /// Set by SetAppValues; null before that.
        /// </summary>
        protected static IVideoWatchedStorageService VideoWatchedStorageService { get; private set; }

        /// <summary>
        /// Returns the type's cache, creating and registering an empty one on first use; later
        /// calls get the same instance until ClearMemoryCache or ClearMemoryCacheForQueryType
        /// replaces it.
        /// </summary>
        protected Dictionary<string, object> GetInMemoryCacheForQuery(Type type)
        {
            Dictionary<string, object> result;
            var typeName = type.Name;
            // Read under the lock too: a Dictionary read is not safe while another thread inserts.
            lock (InMemoryCaches)
                if (InMemoryCaches.TryGetValue(typeName, out result))
                {
                    return result;
                }
            // Checked again under a fresh lock, as another thread may have added the entry between
            // the two locks.
            lock (InMemoryCaches)
            {
                if (InMemoryCaches.TryGetValue(typeName, out result))
                {
                    return result;
                }
                result = new Dictionary<string, object>();
                InMemoryCaches[typeName] = result;
                return result;
            }
        }

        /// <summary>
        /// Settings key for the database folder, so DbPath survives restarts.
        /// </summary>
        static string _DbPathSettingsKey = "DbPathSettingsKey";
        static string _DbPath;

        /// <summary>
        /// Order matters: DbPath is set before _InitTask.Value starts InitAsync, which opens the
        /// connection from DbPath. Reading Value starts the setup only once and the discard does
        /// not wait for it, so a second call changes DbPath without rerunning the setup. An empty
        /// clientId or clientSecret leaves the current value unchanged.
        /// </summary>
        public static void SetAppValues(string path, string clientId, string clientSecret, IVideoWatchedStorageService videoWatchedStorageService)
        {
            VideoWatchedStorageService = videoWatchedStorageService;
            DbPath = path;
            _ = _InitTask.Value;
            if (!string.IsNullOrEmpty(clientId))
                RemoteQueryBase.ClientId = clientId;
            if (!string.IsNullOrEmpty(clientSecret))
                RemoteQueryBase.ClientSecret = clientSecret;
        }

        protected static string DbPath
        {
            get
            {
                // Falls back to the stored setting whenever the field is empty, so a new process
                // finds the folder before SetAppValues runs; on a fresh install it can still be
                // null.
                if (string.IsNullOrEmpty(_DbPath))
                {
                    _DbPath = CrossSettings.Current.GetValueOrDefault(_DbPathSettingsKey, null);
                }
                return _DbPath;
            }
            set
            {
                _DbPath = value;
                // Setting null clears the field but keeps the stored folder, which the getter then
                // reads again.
                if (value != null)
                    CrossSettings.Current.AddOrUpdateValue(_DbPathSettingsKey, value);
            }
        }

        private static SQLiteAsyncConnection _SqLiteAsyncConnection;
        /// <summary>
        /// Created on first access and kept until the demo methods clear it, so the file chosen by
        /// IsDemoMode at that moment stays in use until then. The true argument stores DateTime
        /// columns as ticks.
        /// </summary>
        protected static SQLiteAsyncConnection DbConnectionAsync
        {
            get
            {
                if (_SqLiteAsyncConnection == null)
                {
                    _SqLiteAsyncConnection = new SQLiteAsyncConnection(System.IO.Path.Combine(DbPath, IsDemoMode ? "LocalCache.Demo.db" : "LocalCache.db"), true);
                }
                return _SqLiteAsyncConnection;
            }
        }
    }
}
//Cache
namespace TELVERIX.DataAccess.Infra
{
    public abstract partial class StandardQueryBase
    {
        public static void ClearMemoryCacheForQueryType<T>()
        {
            var typeName = typeof(T).Name;
            lock (InMemoryCaches)
            {
                // Replaces the dictionary rather than clearing it, so code still holding the old
                // one works on that object without touching the new cache.
                InMemoryCaches[typeName] = new Dictionary<string, Object>();
            }
        }
    }
}
//DB
namespace TELVERIX.DataAccess.Infra
{
    public abstract partial class StandardQueryBase
    {
        public static LanguageHelper LanguageHelper { get; set; }

        // Started once DbPath is known (SetAppValues, else the first EnsureInitAsync). A static
        // constructor, which runs first thing in SetAppValues, could read DbPath before it was set
        // and, on a fresh install, fail every query.
        static readonly Lazy<Task> _InitTask = new Lazy<Task>(InitAsync);

        public static void ClearMemoryCache()
        {
            lock (InMemoryCaches)
            {
                // Cleared in place: the map is the object every query locks.
                InMemoryCaches.Clear();
            }
        }

        /// <summary>
        /// On the thread pool, opens the connection, reads user_version, switches to WAL journal
        /// mode, creates any missing tables and columns for every cached type, then sets
        /// user_version to 1. AllImplicit makes a property named Id the primary key and indexes
        /// properties whose names end in Id.
        /// </summary>
        static Task InitAsync()
        {
            return Task.Run(async () =>
            {
                using (var perfMon = new PerfMonitor("StandardQueryBase::InitAsync"))
                {
                    var sqLiteAsyncConnection = DbConnectionAsync;
                    perfMon.TraceSinceLast("StandardQueryBase : db connection creation");
                    await sqLiteAsyncConnection.ExecuteScalarAsync<string>("PRAGMA user_version");
                    perfMon.TraceSinceLast("StandardQueryBase : db version read");
                    // WAL lets reads go on while a write is in progress.
                    await sqLiteAsyncConnection.ExecuteScalarAsync<string>("PRAGMA journal_mode = WAL;");

                    await sqLiteAsyncConnection.CreateTablesAsync(CreateFlags.AllImplicit, typeof(UserInfo), typeof(Video), typeof(Subscription), typeof(PlaylistItem),typeof(Playlist),typeof(InfoOnHome),typeof(ChannelInfo),typeof(ChannelInfoLight),typeof(SeenVideo)).ConfigureAwait(false);
                    await sqLiteAsyncConnection.ExecuteScalarAsync<string>("PRAGMA user_version=1;").ConfigureAwait(false);
                    perfMon.TraceSinceLast("StandardQueryBase : db schema created fully");
                }
            });
        }

        private static async Task CreateV4IndexesAsync(SQLiteAsyncConnection sqLiteAsyncConnection)
        {
            await sqLiteAsyncConnection.ExecuteScalarAsync<string>("CREATE INDEX IF NOT EXISTS 'WatchedShowEpisodeInfo_SeasonNumber_EpisodeNumber' on 'WatchedShowEpisodeInfo'('SeasonNumber','EpisodeNumber');").ConfigureAwait(false);
            await sqLiteAsyncConnection.ExecuteScalarAsync<string>("CREATE INDEX IF NOT EXISTS 'Episode_Number_Season' on 'Episode'('Number','Season');").ConfigureAwait(false);

        }

        private static async Task CreateV7IndexesAsync(SQLiteAsyncConnection sqLiteAsyncConnection)
        {
            await sqLiteAsyncConnection.ExecuteScalarAsync<string>("CREATE INDEX IF NOT EXISTS 'WatchedShowEpisodeInfo_SeasonNumber_EpisodeNumber_ShowId' on 'WatchedShowEpisodeInfo'('SeasonNumber','EpisodeNumber','ShowId');").ConfigureAwait(false);
        }

        /// <summary>
        /// Waits for both the table setup and HttpQueryBase's ETag store setup; if SetAppValues has
        /// not run, this starts the setup with whatever DbPath the settings hold.
        /// </summary>
        public static Task EnsureInitAsync()
        {
            return Task.WhenAll(_InitTask.Value, HttpQueryBase.EnsureEtagDbInitAsync());
        }

        /// <summary>
        /// Clears the ETag store first, so no stored ETag can bring a 304 for data that is no
        /// longer cached, then empties every cached table in one transaction, so either all tables
        /// are emptied or none.
        /// </summary>
        public static async Task ClearAllLocalCacheAsync()
        {
            await HttpQueryBase.ClearAsync();
            await DbConnectionAsync.RunInTransactionAsync((con) =>
            {
                con.DeleteAll<UserInfo>();
                con.DeleteAll<Video>();
                con.DeleteAll<Subscription>();
                con.DeleteAll<PlaylistItem>();
                con.DeleteAll<ChannelInfo>();
                con.DeleteAll<ChannelInfoLight>();
                con.DeleteAll<SeenVideo>();
                con.DeleteAll<Playlist>();
                con.DeleteAll<InfoOnHome>();
            });
        }


        /// <summary>
        /// Picks the file that DbConnectionAsync opens; a change takes effect only once the
        /// connection field is cleared.
        /// </summary>
        public static bool IsDemoMode { get; private set; }

        public static async Task EnterDemoModeAsync()
        {
            // The open database is closed first, so the demo file is not replaced beneath it.
            if (_SqLiteAsyncConnection != null)
                await _SqLiteAsyncConnection.CloseAsync();
            IsDemoMode = true;
            var destFileName = System.IO.Path.Combine(DbPath, "LocalCache.Demo.db");

            var assembly = typeof(StandardQueryBase).GetTypeInfo().Assembly;
            string resourceId = "MIROVIA.DataAccess.Demo.LocalCache.Demo.db";

            // Deletes every file in DbPath whose name contains "Demo" (case-sensitive), which also
            // removes the WAL side files of the old copy, so nothing of it stays beside the new
            // one.
            foreach (var fileDemo in Directory.GetFiles(DbPath).Where(f => f.IndexOf("Demo") >= 0).ToArray())
            {
                try
                {
                    File.Delete(fileDemo);
                }
                catch (Exception ex)
                {
                    //Not important if file is not deleted
                }
            }
            using (Stream stream = assembly.GetManifestResourceStream(resourceId))
            {
                // FileMode.Create truncates any copy that survived the delete loop.
                using (var destStream = File.Open(destFileName, FileMode.Create))
                {
                    await stream.CopyToAsync(destStream);
                    await stream.FlushAsync();
                    await destStream.FlushAsync();
                }
            }

            // Cleared last, so the next DbConnectionAsync access opens the fresh copy with
            // IsDemoMode already true.
            _SqLiteAsyncConnection = null;
        }

        /// <summary>
        /// Only switches the mode and drops the connection; the demo file stays on disk until the
        /// next EnterDemoModeAsync deletes it.
        /// </summary>
        public static void ExitDemoMode()
        {
            IsDemoMode = false;
            var path = DbPath;
            // The demo database is closed, and the next access reopens the normal database file.
            _SqLiteAsyncConnection?.CloseAsync();
            _SqLiteAsyncConnection = null;
        }
    }
}
