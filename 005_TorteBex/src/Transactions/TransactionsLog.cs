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
    /// The transaction log report.
    /// </summary>
    public class TransactionsLog
    {
        /// <summary>
        /// The transactions of the period (of the account).
        /// </summary>
        public async Task<ReportModel> GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID)
        {
            var excelView = new ClosedXML("Transaction Log");
            var description = new List<string>
            {
                "This report lists every transaction captured in the period, of the account when one is chosen, in the order they were captured."
            };
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.ToEndOfDay();
            string sql = "SELECT T.DateCreated, T.DateEffective, T.TransactionID, T.ReservationID, (SELECT TOP 1 NAME FROM SdAccounts WITH (NOLOCK) WHERE AccountID = T.AccountID), COALESCE((SELECT TOP 1 Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = T.ProductID), (SELECT TOP 1 Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = T.PaymentTypeID), (SELECT TOP 1 Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID = T.ExpenseTypeID), (SELECT TOP 1 Name FROM SdlLevies WITH (NOLOCK) WHERE LevyID = T.LevyID), T.Comments), (SELECT TOP 1 Username FROM SdUsers WITH (NOLOCK) WHERE UserID = T.UserID), T.Amount" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.DateCreated BETWEEN @StartDate AND @EndDate AND (@AccountID <= 0 OR T.AccountID = @AccountID)" +
                " ORDER BY T.DateCreated, T.TransactionID";
            DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, new List<DBParam>
            {
                HelperClass.Param("@StartDate", DbType.DateTime, pStartDate),
                HelperClass.Param("@EndDate", DbType.DateTime, pEndDate),
                HelperClass.Param("@AccountID", DbType.Int32, pAccountID)
            }));
            int row = 1;
            HelperClass.WriteTable(excelView, ref row, table, new[] { "Capture Date", "Effective Date", "Transaction", "Folio", "Account", "Description", "User", "Amount" }, 7);
            return Converter.ConvertFromExcel(excelView, "Transaction Log", description, pStartDate, pEndDate);
        }
    }
}
