using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Debtors
{
    /// <summary>
    /// The debtors closing balance report of a day-end.
    /// </summary>
    public class DebtorsClosingBalance
    {
        /// <summary>
        /// The debtors' closing balances at the day-end pReconID.
        /// </summary>
        public Task<ReportModel> DebtorsClosingBalanceReport(int pReconID)
        {
            throw new NotImplementedException();
        }
    }
}
