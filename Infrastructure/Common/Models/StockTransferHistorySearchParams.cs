using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// What the stock transfer history is searched for.
    /// </summary>
    public class StockTransferHistorySearchParams
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }

        /// <summary>
        /// The product, the storage areas and the user; not positive for any.
        /// </summary>
        public int ProductID { get; set; }
        public int FromStorageAreaID { get; set; }
        public int ToStorageAreaID { get; set; }
        public int UserID { get; set; }
    }
}
