/*
 * Builds the Posted to Accounts report by writing a SQL query and passing it to
 * HelperClass.PeriodReport, together with the title, explanation, column headings, dates and the
 * @UserID parameter.
 */
using System;
using System.Data;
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
        public async Task<ReportModel> GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            // Only rows with an account and no reservation are kept, so account postings that are
            // also on a folio are left out. A @UserID of 0 or less turns the user filter off.
            // TransactionID breaks ties between rows with the same DateCreated.
            string sql = "SELECT T.DateCreated, T.DateEffective, (SELECT TOP 1 NAME FROM SdAccounts WITH (NOLOCK) WHERE AccountID = T.AccountID), " + HelperClass.TRANSACTION_DESCRIPTION + ", " + HelperClass.TRANSACTION_USER + ", T.Amount" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND T.DateCreated BETWEEN @StartDate AND @EndDate" +
                " AND (@UserID <= 0 OR T.UserID = @UserID) ORDER BY T.DateCreated, T.TransactionID";
            // The headings follow the select list in order, and index 5 points at the Amount
            // heading.
            return await HelperClass.PeriodReport("Posted to Accounts", new[] { "This report lists what the user (every user when none is chosen) posted to accounts in the period." }, sql,
                new[] { "Capture Date", "Effective Date", "Account", "Description", "User", "Amount" }, new[] { 5 }, pStartDate, pEndDate, HelperClass.Param("@UserID", DbType.Int32, pUserID));
        }
    }
}
