using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The report of what users posted to accounts.
    /// </summary>
    public class PostedToAccounts
    {
        /// <summary>
        /// What the user posted to accounts in the period.
        /// </summary>
        public Task<ReportModel> GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            throw new NotImplementedException();
        }
    }
}
