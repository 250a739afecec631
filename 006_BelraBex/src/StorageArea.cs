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
            throw new NotImplementedException();
        }
    }
}
