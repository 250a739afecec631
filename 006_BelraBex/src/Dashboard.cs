using System;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// The figures of the dashboard.
    /// </summary>
    public class Dashboard
    {
        /// <summary>
        /// The date of the sales reconciliation pReconID.
        /// </summary>
        public static async Task<DateTime> GetSalesReconDate(int pReconID)
        {
            throw new NotImplementedException();
        }
    }
}
