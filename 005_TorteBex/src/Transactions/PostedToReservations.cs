using System;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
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
            var excelView = new ClosedXML("Posted to Reservations");
            var description = new List<string>
            {
                "This report lists what the user (every user when none is chosen) posted to reservations in the period."
            };
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.ToEndOfDay();
            string sql = "SELECT T.DateCreated, T.DateEffective, T.ReservationID, COALESCE((SELECT TOP 1 Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = T.ProductID), (SELECT TOP 1 Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = T.PaymentTypeID), (SELECT TOP 1 Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID = T.ExpenseTypeID), (SELECT TOP 1 Name FROM SdlLevies WITH (NOLOCK) WHERE LevyID = T.LevyID), T.Comments), (SELECT TOP 1 Username FROM SdUsers WITH (NOLOCK) WHERE UserID = T.UserID), T.Amount" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID IS NOT NULL AND T.DateCreated BETWEEN @StartDate AND @EndDate" +
                " AND (@UserID <= 0 OR T.UserID = @UserID) ORDER BY T.DateCreated, T.TransactionID";
            DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, new List<DBParam>
            {
                HelperClass.Param("@StartDate", DbType.DateTime, pStartDate),
                HelperClass.Param("@EndDate", DbType.DateTime, pEndDate),
                HelperClass.Param("@UserID", DbType.Int32, pUserID)
            }));
            int row = 1;
            HelperClass.WriteTable(excelView, ref row, table, new[] { "Capture Date", "Effective Date", "Folio", "Description", "User", "Amount" }, 5);
            return Converter.ConvertFromExcel(excelView, "Posted to Reservations", description, pStartDate, pEndDate);
        }
    }
}
