using System.Threading.Tasks;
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
            return SdlCache.ListIsNullOrEmpty(pList);
        }

        /// <summary>
        /// Whether pList is null or holds no item.
        /// </summary>
        public static bool ListIsNullOrEmpty<T>(this IList<T> pList)
        {
            return SdlCache.ListIsNullOrEmpty(pList);
        }

        /// <summary>
        /// Whether pValue is a whole number that fits an int.
        /// </summary>
        public static bool IsInt(this string pValue)
        {
            return int.TryParse(pValue, out _);
        }

        /// <summary>
        /// The database value pValue as a decimal, as DBUtils.SQLObjectGetDecimal reads it.
        /// </summary>
        public static decimal SQLObjectGetDecimal(this object pValue)
        {
            return DBUtils.SQLObjectGetDecimal(pValue);
        }

        /// <summary>
        /// The database value pValue as an ID, as DBUtils.SQLObjectGetId reads it.
        /// </summary>
        public static int SQLObjectGetId(this object pValue)
        {
            return DBUtils.SQLObjectGetId(pValue);
        }

        /// <summary>
        /// Keeps the report pFile online for the user pActiveUserID.
        /// </summary>
        public static async Task SaveToFile(this byte[] pFile, string pReportName, int pActiveUserID)
        {
            // Kept by the web services under the venue and the user, the newest under its name.
            await new Wrapper.CommunicationWrapper(Infrastructure.Common.Enums.APIs.WebServices).PostAsync<int>("/Reports/File?pVenueID=" + SdlCache.ActiveVenue.VenueID + "&pUserID=" + pActiveUserID + "&pReportName=" + Uri.EscapeDataString(pReportName), Convert.ToBase64String(pFile));
        }
    }
}
