/*
 * Builds the casual sales report. One query lists the cash-sale product transactions of the period
 * in date order, and the shared period report helper lays them out.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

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
            // The product description and user columns come from SQL fragments kept on
            // HelperClass. Ordering by TransactionID after the date keeps transactions with the
            // same date in a fixed order.
            string sql = "SELECT T.DateEffective, " + HelperClass.TRANSACTION_DESCRIPTION + ", T.Quantity, T.Tax, T.Amount, " + HelperClass.TRANSACTION_USER +
                " FROM SdTransactions T WITH (NOLOCK) WHERE T.IsCashSale = 1 AND T.ProductID IS NOT NULL AND T.DateEffective BETWEEN @StartDate AND @EndDate ORDER BY T.DateEffective, T.TransactionID";
            // Indexes 2 to 4 are Quantity, Tax and Amount.
            return await HelperClass.PeriodReport("Casual Sales", new[] { "This report lists the cash sales of the period: the sales not charged to a reservation or an account." }, sql,
                new[] { "Effective Date", "Product", "Quantity", "Tax", "Amount", "User" }, new[] { 2, 3, 4 }, pStartDate, pEndDate);
        }
    }
}
