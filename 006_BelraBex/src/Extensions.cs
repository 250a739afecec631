using System;
using System.Collections.Generic;

namespace BelraBex
{
    /// <summary>
    /// Extension methods that the business logic calls on lists and strings.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Whether pList is null or holds no item.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IList<T> pList)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether pList is null or holds no item.
        /// </summary>
        public static bool ListIsNullOrEmpty<T>(this IList<T> pList)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether pValue is a whole number that fits an int.
        /// </summary>
        public static bool IsInt(this string pValue)
        {
            throw new NotImplementedException();
        }
    }
}
