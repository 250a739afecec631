using System;
using System.Collections.Generic;

namespace BelraBex
{
    /// <summary>
    /// Tests on lists.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Whether a list is null or holds nothing.
        /// </summary>
        public static bool ListIsNullOrEmpty<T>(this IList<T> pList)
        {
            return SdlCache.ListIsNullOrEmpty(pList);
        }
    }
}
