using System.Collections.Generic;

namespace BelraBex
{
    /// <summary>
    /// SdlCache's list check, called on the list itself.
    /// </summary>
    public static class ListExtensions
    {
        public static bool ListIsNullOrEmpty<T>(this IList<T> pList)
        {
            return SdlCache.ListIsNullOrEmpty(pList);
        }
    }
}
