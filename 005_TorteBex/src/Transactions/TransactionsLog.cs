using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The transaction log report.
    /// </summary>
    public class TransactionsLog
    {
        /// <summary>
        /// The transactions of the period (of the account).
        /// </summary>
        public Task<ReportModel> GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID)
        {
            throw new NotImplementedException();
        }
    }
}
