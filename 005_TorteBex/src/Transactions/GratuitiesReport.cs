using System;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The gratuities report.
    /// </summary>
    public class GratuitiesReport
    {
        /// <summary>
        /// The gratuities of the period.
        /// </summary>
        public async Task<ReportModel> GetGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
        {
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.ToEndOfDay();
            string sql = "SELECT T.DateEffective, (SELECT TOP 1 Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID = T.ExpenseTypeID), T.Comments, " + HelperClass.TRANSACTION_USER + ", T.Amount" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.ExpenseTypeID IN (17, 18, 19) AND T.PaymentTypeID IS NULL AND T.DateEffective BETWEEN @StartDate AND @EndDate" +
                " AND (@PaidOnly = 0 OR T.TipPaid_TransactionID IS NOT NULL) ORDER BY T.DateEffective, T.TransactionID";
            return await HelperClass.TableReport("Gratuities", new List<string>
            {
                "This report lists the gratuities (expense types 17, 18 and 19) of the period, with the user who took them.",
                "With paid gratuities only, the gratuities that have been paid out to the staff."
            }, sql, new List<DBParam>
            {
                HelperClass.Param("@StartDate", DbType.DateTime, pStartDate),
                HelperClass.Param("@EndDate", DbType.DateTime, pEndDate),
                HelperClass.Param("@PaidOnly", DbType.Boolean, pPaidGratuities)
            }, new[] { "Effective Date", "Gratuity", "Comments", "User", "Amount" }, new int[] { 4 }, pStartDate, pEndDate);
        }
    }
}
