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
    /// The casual sales report.
    /// </summary>
    public class CasualSales
    {
        /// <summary>
        /// The casual sales of the period.
        /// </summary>
        public async Task<ReportModel> GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
        {
            var excelView = new ClosedXML("Casual Sales");
            var description = new List<string>
            {
                "This report lists the cash sales of the period: the sales not charged to a reservation or an account."
            };
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.ToEndOfDay();
            string sql = "SELECT T.DateEffective, COALESCE((SELECT TOP 1 Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = T.ProductID), (SELECT TOP 1 Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = T.PaymentTypeID), (SELECT TOP 1 Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID = T.ExpenseTypeID), (SELECT TOP 1 Name FROM SdlLevies WITH (NOLOCK) WHERE LevyID = T.LevyID), T.Comments), T.Quantity, T.Tax, T.Amount, (SELECT TOP 1 Username FROM SdUsers WITH (NOLOCK) WHERE UserID = T.UserID)" +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.IsCashSale = 1 AND T.ProductID IS NOT NULL AND T.DateEffective BETWEEN @StartDate AND @EndDate ORDER BY T.DateEffective, T.TransactionID";
            DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, new List<DBParam>
            {
                HelperClass.Param("@StartDate", DbType.DateTime, pStartDate),
                HelperClass.Param("@EndDate", DbType.DateTime, pEndDate)
            }));
            int row = 1;
            HelperClass.WriteTable(excelView, ref row, table, new[] { "Effective Date", "Product", "Quantity", "Tax", "Amount", "User" }, 2, 3, 4);
            return Converter.ConvertFromExcel(excelView, "Casual Sales", description, pStartDate, pEndDate);
        }
    }
}
