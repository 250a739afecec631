/*
 * Builds the Posted to Reservations report by writing a SQL query for transactions on any
 * reservation and passing it to HelperClass.PeriodReport, together with its title, explanation,
 * column headings, dates and the @UserID parameter.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The report of what users posted to reservations.
    /// </summary>
    public class PostedToReservations
    {
        /// <summary>
        /// What the user posted to reservations in the period.
        /// </summary>
        public async Task<ReportModel> GetPostedToReservationReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            // Any transaction with a ReservationID is kept, whether or not it also has an account.
            // The reservation ID fills the Folio column. A @UserID of 0 or less makes the OR true,
            // so every user's rows are returned.
            string sql = "SELECT T.DateCreated, T.DateEffective, T.ReservationID, " + HelperClass.TRANSACTION_DESCRIPTION + ", " + HelperClass.TRANSACTION_USER + ", T.Amount" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID IS NOT NULL AND T.DateCreated BETWEEN @StartDate AND @EndDate" +
                " AND (@UserID <= 0 OR T.UserID = @UserID) ORDER BY T.DateCreated, T.TransactionID";
            // The six headings match the six selected columns by position, so index 5 is Amount.
            return await HelperClass.PeriodReport("Posted to Reservations", new[] { "This report lists what the user (every user when none is chosen) posted to reservations in the period." }, sql,
                new[] { "Capture Date", "Effective Date", "Folio", "Description", "User", "Amount" }, new[] { 5 }, pStartDate, pEndDate, HelperClass.Param("@UserID", DbType.Int32, pUserID));
        }
    }
}
