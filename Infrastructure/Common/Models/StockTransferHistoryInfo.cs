/*
 * Holds one transfer history line as plain auto-properties. Each storage area appears as both an
 * ID and a name, and nothing checks that the two agree.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A stock transfer in the transfer history.
    /// </summary>
    public class StockTransferHistoryInfo
    {
        public DateTime TransferDate { get; set; }
        public int ProductID { get; set; }
        public string ProductName { get; set; }
        public int FromStorageAreaID { get; set; }
        public string FromStorageAreaName { get; set; }
        public int ToStorageAreaID { get; set; }
        public string ToStorageAreaName { get; set; }
        /// <summary>
        /// Units is a decimal, and no sign or range is enforced.
        /// </summary>
        public decimal Units { get; set; }
        public int UserID { get; set; }
    }
}
