using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The gratuities report.
    /// </summary>
    public class GratuitiesReport
    {
        /// <summary>
        /// The gratuities of the period.
        /// </summary>
        public Task<ReportModel> GetGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
        {
            throw new NotImplementedException();
        }
    }
}
