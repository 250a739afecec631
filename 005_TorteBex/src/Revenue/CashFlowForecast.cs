using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The cash flow forecast report.
    /// </summary>
    public class CashFlowForecast
    {
        /// <summary>
        /// The forecast cash flow of the period.
        /// </summary>
        public Task<ReportModel> CashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            throw new NotImplementedException();
        }
    }
}
