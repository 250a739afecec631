/*
 * Builds the debtors closing balance report: for each debtor account, the sum of its transactions
 * up to and including the given day-end, passed to the shared table-report helper.
 */
using System;
using System.Data;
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
        public async Task<ReportModel> DebtorsClosingBalanceReport(int pReconID)
        {
            // Transactions of a reservation and those not yet in a day-end are left out. Every
            // day-end up to @ReconID counts, so the balance accumulates. Zero balances drop out: a
            // 500 charge in day-end 3 and a −500 payment in day-end 5 show 500 at day-end 4 and no
            // row at day-end 5.
            string sql = "SELECT T.AccountID, (SELECT TOP 1 NAME FROM SdAccounts WITH (NOLOCK) WHERE AccountID = T.AccountID), SUM(T.Amount)" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND T.SalesReconID IS NOT NULL AND T.SalesReconID <= @ReconID" +
                " GROUP BY T.AccountID HAVING SUM(T.Amount) <> 0 ORDER BY T.AccountID";
            // The 2 matches the position, counted from zero, of the Closing Balance caption among
            // the three column captions.
            return await HelperClass.TableReport("Debtors Closing Balance", new[] { "This report shows the balance of each debtor account at the close of the day-end." }, sql,
                new[] { "Account", "Name", "Closing Balance" }, new[] { 2 }, default, default, HelperClass.Param("@ReconID", DbType.Int32, pReconID));
        }
    }
}
