/*
 * Looks up a storage area's name by AreaID, blocking until the query returns.
 */
using System;

namespace BelraBex
{
    /// <summary>
    /// The storage areas of stock.
    /// </summary>
    public class StorageArea
    {
        public static string GetStorageAreaName(int pStorageAreaID)
        {
            return DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT Name FROM SdlStorageAreas WITH (NOLOCK) WHERE AreaID=@ID", "@ID", pStorageAreaID).GetAwaiter().GetResult());
        }
    }
}
