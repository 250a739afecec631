using System;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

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
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.ToEndOfDay();
            string sql = "SELECT T.DateCreated, T.DateEffective, T.ReservationID, " + HelperClass.TRANSACTION_DESCRIPTION + ", " + HelperClass.TRANSACTION_USER + ", T.Amount" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID IS NOT NULL AND T.DateCreated BETWEEN @StartDate AND @EndDate" +
                " AND (@UserID <= 0 OR T.UserID = @UserID) ORDER BY T.DateCreated, T.TransactionID";
            return await HelperClass.TableReport("Posted to Reservations", new List<string>
            {
                "This report lists what the user (every user when none is chosen) posted to reservations in the period."
            }, sql, new List<DBParam>
            {
                HelperClass.Param("@StartDate", DbType.DateTime, pStartDate),
                HelperClass.Param("@EndDate", DbType.DateTime, pEndDate),
                HelperClass.Param("@UserID", DbType.Int32, pUserID)
            }, new[] { "Capture Date", "Effective Date", "Folio", "Description", "User", "Amount" }, new int[] { 5 }, pStartDate, pEndDate);
        }
    }
}
