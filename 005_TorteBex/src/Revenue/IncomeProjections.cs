using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The revenue projections report.
    /// </summary>
    public class IncomeProjections
    {
        /// <summary>
        /// The projected revenue from pStartDate.
        /// </summary>
        public Task<ReportModel> IncomeProjectionsReport(DateTime pStartDate)
        {
            throw new NotImplementedException();
        }
    }
}
