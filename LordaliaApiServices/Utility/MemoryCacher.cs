using System;
using System.Runtime.Caching;

namespace Lordalia.Api.Services.Utility
{
    /// <summary>
    /// The process-wide cache of sessions and property-server addresses, keyed by strings.
    /// </summary>
    public static class MemoryCacher
    {
        /// <summary>
        /// The cached value, or null when nothing is stored under pKey.
        /// </summary>
        public static object GetValue(string pKey)
        {
            return MemoryCache.Default.Get(pKey);
        }

        /// <summary>
        /// Stores pValue under pKey until pAbsExpiration, or for good when none is given; a key that
        /// is already stored keeps its value.
        /// </summary>
        public static bool Add(string pKey, object pValue, DateTimeOffset? pAbsExpiration = null)
        {
            return MemoryCache.Default.Add(pKey, pValue, pAbsExpiration ?? ObjectCache.InfiniteAbsoluteExpiration);
        }

        public static void Delete(string pKey)
        {
            if (MemoryCache.Default.Contains(pKey))
            {
                MemoryCache.Default.Remove(pKey);
            }
        }
    }
}
