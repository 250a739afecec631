using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The sales per day by product report.
    /// </summary>
    public class PerDayByProduct
    {
        /// <summary>
        /// The sales per day of each product in the period.
        /// </summary>
        public Task<ReportModel> PerDayByProductReport(DateTime pStartDate, DateTime pEndDate, bool pIncInActive)
        {
            throw new NotImplementedException();
        }
    }
}
