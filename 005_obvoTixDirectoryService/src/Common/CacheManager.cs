using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Helper;

namespace obvoTix.DirectoryService.Common
{
    /// <summary>
    /// Portal Cach Manager
    /// </summary>
    public class CacheManager
    {
        /// <summary>
        /// Deletes the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public static void Delete(string key)
        {
            // When HttpRuntime.Cache is null, nothing happens. Removing a key that is not cached
            // does not throw.
            if (HttpRuntime.Cache != null) HttpRuntime.Cache.Remove(key);
        }
    }

    /// <summary>
    /// Generic Cache Manager
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CacheManager<T> where T : class
    {
        /// <summary>
        /// Gets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="getData">The get data.</param>
        /// <returns></returns>
        public static T Get(string key, DataRetrievalClosure getData)
        {
            // The default is an absolute expiry 15 minutes from now, e.g. a miss at 10:00 stays
            // cached until 10:15.
            return Get(key, getData, System.DateTime.UtcNow.AddMinutes(15));
        }

        /// <summary>
        /// Gets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="getData">The get data.</param>
        /// <param name="expiration">The expiration.</param>
        /// <returns></returns>
        public static T Get(string key, DataRetrievalClosure getData, DateTime expiration)
        {
            // Absolute and sliding expiration cannot both be set, so sliding is switched off here.
            return Get(key, getData, expiration, Cache.NoSlidingExpiration, null);
        }

        /// <summary>
        /// Gets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="getData">The get data.</param>
        /// <param name="expiration">The expiration.</param>
        /// <param name="slidingExpiration">The sliding expiration.</param>
        /// <param name="dependencies">The dependencies.</param>
        /// <returns></returns>
        private static T Get(string key, DataRetrievalClosure getData, DateTime expiration, TimeSpan slidingExpiration, CacheDependency dependencies)
        {
            var statusReport = new StatusReport();

            var data = HttpRuntime.Cache[key] as T;

            if (data == null)
            {
                // Interning maps equal key strings to one object. All callers with the same key
                // therefore share one lock, and only one of them runs getData.
                lock (string.Intern(key))
                {
                    // The entry is read again under the lock, because another thread may have
                    // filled it while this one waited.
                    data = (T) HttpRuntime.Cache[key];
                    if (data == null)
                    {
                        data = getData();

                        // A null result is not cached, so getData runs again on the next call.
                        if (data != null)
                        {
                            // NotRemovable keeps the entry through memory pressure. It leaves only
                            // by expiry, dependency or explicit removal.
                            HttpRuntime.Cache.Insert(key, data, dependencies,
                                                     expiration, slidingExpiration,
                                                     CacheItemPriority.NotRemovable, null);
                        }
                    }
                }
            }
            return data;
        }

        public static void UpdateComputer(string key, Computer item, DateTime expiration, TimeSpan slidingExpiration, CacheDependency dependencies)
        {
            // When the list is not cached, nothing is updated and the next Get reloads it.
            var cacheList = HttpRuntime.Cache[key] as List<Computer>;

            if (cacheList == null)
                return;

            // Names are compared trimmed and without regard to case. A null name on item or on a
            // cached entry throws.
            var old = cacheList.Where(p => p.Name.Trim().ToLower().Equals(item.Name.Trim().ToLower())).FirstOrDefault();

            if (old == null)
            {
                Log.WriteWarning("Could not find computer " + item.Name + ". Cache could not be updated! Cache item will be updated on next cache reload.");
                return;
            }

            cacheList = new List<Computer>(cacheList);
            // Every entry with that name is removed, so duplicates collapse into the single new
            // item.
            cacheList.RemoveAll(p => p.Name.Trim().ToLower().Equals(item.Name.Trim().ToLower()));
            // ID and room data come from the cached entry and overwrite whatever the incoming item
            // carried.
            item.ID = old.ID;
            item.Room = old.Room;
            item.RoomId = old.RoomId;

            // A copy of the cached list is changed, so readers already holding the old list are not disturbed.
            cacheList.Add(item);

            HttpRuntime.Cache.Remove(key);
            // Reinserting applies the caller's expiration and dependencies from now on, replacing
            // those of the old entry.
            HttpRuntime.Cache.Insert(key, cacheList, dependencies,
                                        expiration, slidingExpiration,
                                        CacheItemPriority.NotRemovable, null);
        }

        /// <summary>
        /// DataRetrievalClosure Delegate
        /// </summary>
        /// <returns></returns>
        public delegate T DataRetrievalClosure();
    }
}
