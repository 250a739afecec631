using System;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// The closing of the stock of the storage areas at a day end.
    /// </summary>
    public class StockClose
    {
        /// <summary>
        /// Closes the stock of the day end pReconID.
        /// </summary>
        public static Task CloseStock(int pUserID, int pReconID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The date of the last stock close.
        /// </summary>
        public static Task<DateTime> GetLastStockCloseDate()
        {
            throw new NotImplementedException();
        }
    }
}
