/*
 * Wraps the ASP.NET HttpRuntime cache. The non-generic class removes an entry by key. The generic
 * class returns a cached reference-type value, and on a miss it calls the supplied delegate,
 * stores a non-null result and returns it. Both public Get overloads lead into one private method
 * with an absolute expiration (15 minutes from now by default), no sliding expiration and no
 * dependencies.
 */
using System;
using System.Web;
using System.Web.Caching;

namespace obvoTix.Service.Helper
{
    internal class CacheManager
    {
        public static void Delete(string key)
        {
            if(HttpRuntime.Cache!=null)
            {
                HttpRuntime.Cache.Remove(key);
            }
        }
    }

    internal class CacheManager<T> where T : class
    {
        public delegate T DataRetrievalClosure();

        public static T Get(string key, DataRetrievalClosure getData)
        {
            return Get(key, getData, DateTime.UtcNow.AddMinutes(15));
        }

        public static T Get(string key, DataRetrievalClosure getData, DateTime expiration)
        {
            return Get(key, getData, expiration, Cache.NoSlidingExpiration, null);
        }

        private static T Get(string key, DataRetrievalClosure getData, DateTime expiration, TimeSpan slidingExpiration, CacheDependency dependencies)
        {
            T x = HttpRuntime.Cache[key] as T;
            if (x == null)
            {
                // The interned string gives every caller with an equal key the same lock object,
                // so concurrent misses on one key run getData once. The second read inside the
                // lock picks up a value another thread just inserted.
                lock (String.Intern(key))
                {
                    x = (T)HttpRuntime.Cache[key];
                    if (x == null)
                    {
                        x = getData();

                        // A null result is returned but not cached, so the next call runs getData
                        // again.
                        if (x != null)
                        {
                            HttpRuntime.Cache.Insert(key, x, dependencies, expiration, slidingExpiration, CacheItemPriority.NotRemovable, null);
                        }
                    }
                }
            }
            return x;
        }
    }
}
