using System;
using System.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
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
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date.ToEndOfDay();
            string sql = "SELECT T.DateEffective, " + HelperClass.TRANSACTION_DESCRIPTION + ", T.Quantity, T.Tax, T.Amount, " + HelperClass.TRANSACTION_USER +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.IsCashSale = 1 AND T.ProductID IS NOT NULL AND T.DateEffective BETWEEN @StartDate AND @EndDate ORDER BY T.DateEffective, T.TransactionID";
            return await HelperClass.TableReport("Casual Sales", new List<string>
            {
                "This report lists the cash sales of the period: the sales not charged to a reservation or an account."
            }, sql, new List<DBParam>
            {
                HelperClass.Param("@StartDate", DbType.DateTime, pStartDate),
                HelperClass.Param("@EndDate", DbType.DateTime, pEndDate)
            }, new[] { "Effective Date", "Product", "Quantity", "Tax", "Amount", "User" }, new int[] { 2, 3, 4 }, pStartDate, pEndDate);
        }
    }
}
