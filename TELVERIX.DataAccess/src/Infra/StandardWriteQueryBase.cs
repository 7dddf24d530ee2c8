/*
 * Base for queries that send a change to the server instead of reading data: it turns off
 * persistent caching, cache reads and ETag handling, and has no local result to return or save.
 * After each remote call it removes the entry for that URL from the type's in-memory cache, so no
 * stale entry for that URL remains.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELVERIX.DataAccess.Infra
{
    public abstract class StandardWriteQueryBase<T> : StandardQueryBase<T> where T : class, new()
    {
        protected StandardWriteQueryBase()
        {
            DisableWriteToPersistentCache = true;
            DisableReadFromCache = true;
            DisableEtagManagement = true;
        }

        /// <summary>
        /// A write has no local result, and it saves what it changes itself.
        /// </summary>
        protected override Task<T> ExecuteLocalAsync()
        {
            return Task.FromResult<T>(null);
        }

        protected override Task SaveLocalAsync(T toSave)
        {
            return Task.FromResult(true);
        }

        protected override void OnRemoteExecuted(string cacheKeyForUrl)
        {
            base.OnRemoteExecuted(cacheKeyForUrl);
            Dictionary<string, object> cacheResultExecuting;
            // Monitor locks are reentrant, so GetInMemoryCacheForQuery taking InMemoryCaches again
            // inside this lock does not deadlock.
            lock (InMemoryCaches)
            {
                cacheResultExecuting = GetInMemoryCacheForQuery(GetType()); 
            }
            lock (cacheResultExecuting)
            {
                Object tempCachedObject;
                // A missing key is simply skipped.
                if (cacheResultExecuting.TryGetValue(cacheKeyForUrl, out tempCachedObject))
                {
                    cacheResultExecuting.Remove(cacheKeyForUrl);
                }

            }
        }
    }
}
