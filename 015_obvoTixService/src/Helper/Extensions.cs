/*
 * Adds DistinctBy, which lazily yields each element whose key has not been seen before, so the
 * first element per key wins. Keys 1, 2, 1 yield the first two elements.
 */
using System;
using System.Collections.Generic;  // HashSet
using System.Security.Principal;
using System.Web;

namespace obvoTix.Service.Helper
{
    public static class Extensions
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
