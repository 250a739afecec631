using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The casual sales report.
    /// </summary>
    public class CasualSales
    {
        /// <summary>
        /// The casual sales of the period.
        /// </summary>
        public Task<ReportModel> GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
        {
            throw new NotImplementedException();
        }
    }
}
