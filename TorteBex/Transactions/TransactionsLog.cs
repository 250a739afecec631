/*
 * Builds the Transaction Log report, which lists all transactions created in the period, or those
 * of one account. It does this by writing a SQL query and passing it to HelperClass.PeriodReport
 * with the title, explanation, headings, dates and @AccountID.
 */
using System;
using System.Data;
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
        public async Task<ReportModel> GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID)
        {
            // No account or reservation condition applies here, unlike the Posted to reports. When
            // an account is chosen, rows whose AccountID is NULL drop out because NULL never
            // equals @AccountID. The account name subquery yields NULL when no account matches.
            string sql = "SELECT T.DateCreated, T.DateEffective, T.TransactionID, T.ReservationID, (SELECT TOP 1 NAME FROM SdAccounts WITH (NOLOCK) WHERE AccountID = T.AccountID), " + HelperClass.TRANSACTION_DESCRIPTION + ", " + HelperClass.TRANSACTION_USER + ", T.Amount" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.DateCreated BETWEEN @StartDate AND @EndDate AND (@AccountID <= 0 OR T.AccountID = @AccountID)" +
                " ORDER BY T.DateCreated, T.TransactionID";
            // There are eight headings for eight columns, so index 7 is Amount.
            return await HelperClass.PeriodReport("Transaction Log", new[] { "This report lists every transaction captured in the period, of the account when one is chosen, in the order they were captured." }, sql,
                new[] { "Capture Date", "Effective Date", "Transaction", "Folio", "Account", "Description", "User", "Amount" }, new[] { 7 }, pStartDate, pEndDate, HelperClass.Param("@AccountID", DbType.Int32, pAccountID));
        }
    }
}
