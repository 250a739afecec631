using Infrastructure.Common.Models;
using System.Collections.Generic;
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

        /// <summary>
        /// The revenue summary of the product types for the dashboard.
        /// </summary>
        public static Task<DashboardRevenueModel> GetRevenueSummaryReportData(List<int> pProductType, bool pGross, DateTime pStartDate, DateTime pEndDate)
        {
            throw new NotImplementedException();
        }
    }
}
