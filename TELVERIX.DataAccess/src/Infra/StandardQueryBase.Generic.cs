/*
 * Runs a typed query through an in-memory cache, a persistent local store and a remote source, in
 * that order. ExecuteAsync takes a per-cache-key async lock and returns a cached hit if there is
 * one. Otherwise it calls ExecuteRemoteAsync; on a not-modified reply it re-reads the cache, else
 * it saves the result locally and puts it in memory. Subclasses supply the remote read, local read
 * and local save, while the memory caches and async locks live in static maps on
 * StandardQueryBase.
 */
using System;
using System.Collections.Generic;
using TELVERIX.AsyncHelpers;
using System.Threading.Tasks;
using System.Threading;
namespace TELVERIX.DataAccess.Infra
{
  using System.Diagnostics;

  public abstract class StandardQueryBase<T> : RemoteQueryBase where T : class, new()
  {
    public bool DisableReadFromCache { get; set; }
    public bool DisableReadFromPersistentCache { get; set; }
    public bool DisableWriteToPersistentCache { get; set; }
    public bool DisableMemoryCache { get; set; }
    public bool DisableRemoteReading { get; set; }
    public bool ResultWillBeIgnored { get; set; }

    protected virtual void OnRemoteExecuted(string cacheKeyUrl) { }

    public Task<T> ExecuteAsync()
    {
      return ExecuteAsync(CancellationToken.None);
    }

    /// <summary>
    /// Looks in this query type's memory dictionary first, and a null entry counts as a miss. It
    /// then falls back to ExecuteLocalAsync unless persistent reads are disabled; a null task from
    /// that call becomes a null result.
    /// </summary>
    private Task<T> ReadFromCacheAsync(string cacheKeyForUrl)
    {
      Dictionary<string, object> memoryCache;

      lock (StandardQueryBase.InMemoryCaches)
      {
        memoryCache = GetInMemoryCacheForQuery(GetType());
      }

      lock (memoryCache)
      {
        object found;

        if (memoryCache.TryGetValue(cacheKeyForUrl, out found))
        {
          if (found != null)
          {
            return Task.FromResult(found as T);
          }
        }
      }

      if (DisableReadFromPersistentCache)
        return Task.FromResult<T>(null);

      return ExecuteLocalAsync() ?? Task.FromResult<T>(null);
    }

    public async Task<T> ExecuteAsync(CancellationToken cancellationToken)
    {
      var url = GetFormattedUrl();
      var cacheKeyForUrl = GetCacheKeyForUrl(url);
      await StandardQueryBase.EnsureInitAsync().ConfigureAwait(false);

      // Demo mode forces cache reads on, and turns remote reading off only when the query needs a
      // connected user.
      if (StandardQueryBase.IsDemoMode)
      {
        DisableReadFromCache = false;
        DisableReadFromPersistentCache = false;
        DisableRemoteReading = NeedAConnectedUser;
      }



      // Serializes runs for the same cache key, so a waiting caller can then find what the first
      // one cached.
      using (var asyncLocker = await GetQueryAsyncLock(cacheKeyForUrl).LockAsync().ConfigureAwait(false))
      {
        if (!DisableReadFromCache)
        {
          var cache = await ReadFromCacheAsync(cacheKeyForUrl).ConfigureAwait(false);

          if (cache != null)
          {
            // An empty cached list counts as a miss, so the remote source is asked again; any
            // other non-null value is returned as is.
            var cacheList = cache as System.Collections.IList;

            if (cacheList != null)
            {
              if (cacheList.Count > 0)
                return cache;
            }
            else
            {
              return cache;
            }
          }
        }

        // Callers get an empty T, not null, when remote reading is off.
        if (DisableRemoteReading)
          return new T();

        var remote = await ExecuteRemoteAsync(cancellationToken).ConfigureAwait(false);
        OnRemoteExecuted(cacheKeyForUrl);

        // Not-modified returns the cached copy, or an empty T if none is found.
        if (IsNotModified)
        {
          if (ResultWillBeIgnored)
            return null;

          var result = await ReadFromCacheAsync(cacheKeyForUrl).ConfigureAwait(false) ??
                       new T();

          return result;
        }

        if (!DisableWriteToPersistentCache)
        {
          try
          {
            await SaveLocalAsync(remote).ConfigureAwait(false);
          }
          catch (Exception)
          {
            if (Debugger.IsAttached)
              Debugger.Break();

            // A failed local save is swallowed after clearing this key's etag, and the remote
            // result still goes into memory.
            await ClearEtagForUrlAsync(cacheKeyForUrl).ConfigureAwait(false);
          }
        }

        // The outer lock guards lookup of the per-type dictionary; the inner lock guards that
        // dictionary's entries.
        lock (StandardQueryBase.InMemoryCaches)
        {
          var memoryCache = GetInMemoryCacheForQuery(GetType());

          lock (memoryCache)
            memoryCache[cacheKeyForUrl] = remote;
        }

        return remote;
      }
    }

    /// <summary>
    /// Checks without the map lock, then again under it before creating, so each key keeps a single
    /// AsyncLock.
    /// </summary>
    private AsyncLock GetQueryAsyncLock(string cacheKeyForUrl)
    {
      AsyncLock result;

      if (StandardQueryBase.AsyncLocksMaps.TryGetValue(cacheKeyForUrl, out result))
        return result;

      lock (StandardQueryBase.AsyncLocksMaps)
      {
        if (StandardQueryBase.AsyncLocksMaps.TryGetValue(cacheKeyForUrl, out result))
        {
          return result;
        }

        result = new AsyncLock();
        StandardQueryBase.AsyncLocksMaps[cacheKeyForUrl] = result;

        return result;
      }
    }

    /// <summary>
    /// Clears every entry of this query type's memory dictionary, not just the current key.
    /// </summary>
    public void ClearMemoryCacheForQuery()
    {
      Dictionary<string, object> memoryCache;

      lock (StandardQueryBase.InMemoryCaches)
      {
        memoryCache = GetInMemoryCacheForQuery(GetType());
      }

      var url = GetFormattedUrl();
      GetCacheKeyForUrl(url);

      lock (memoryCache)
        memoryCache.Clear();
    }

    /// <summary>
    /// Empties every type's memory dictionary, then returns HttpQueryBase.ClearAsync's task.
    /// </summary>
    public static Task ClearAllCacheAsync()
    {
      // Cleared in place: the map is the object every query locks.
      lock (StandardQueryBase.InMemoryCaches)
        StandardQueryBase.InMemoryCaches.Clear();

      return HttpQueryBase.ClearAsync();
    }

    protected abstract Task<T> ExecuteRemoteAsync(CancellationToken cancellationToken);
    protected abstract Task<T> ExecuteLocalAsync();
    protected abstract Task SaveLocalAsync(T toSave);
  }



}
