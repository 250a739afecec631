using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Cashup
{
    /// <summary>
    /// The cash-up summary report.
    /// </summary>
    public class CashupSummary
    {
        /// <summary>
        /// The summary of the cash-up.
        /// </summary>
        public Task<ReportModel> GetCashupSummaryReport(int pUserID, int pCashUpID, bool pExcludeChecked, int pActiveUserID)
        {
            throw new NotImplementedException();
        }
    }
}
