/*
 * Builds the per-day-by-product report. One query sums each product's quantity, tax and amount for
 * each day of the period, and the shared period report helper lays out the rows.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The sales per day by product report.
    /// </summary>
    public class PerDayByProduct
    {
        /// <summary>
        /// The sales per day of each product in the period.
        /// </summary>
        public async Task<ReportModel> PerDayByProductReport(DateTime pStartDate, DateTime pEndDate, bool pIncInActive)
        {
            // Grouping on the date part puts all of a product's sales on one day into one row, and
            // rows are keyed by product name. Inactive products are left out unless pIncInActive
            // is set.
            string sql = "SELECT P.Name, CONVERT(date, T.DateEffective), SUM(T.Quantity), SUM(T.Tax), SUM(T.Amount)" +
                " FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID" +
                " WHERE T.DateEffective BETWEEN @StartDate AND @EndDate AND (@IncInActive = 1 OR P.IsActive = 1)" +
                " GROUP BY P.Name, CONVERT(date, T.DateEffective) ORDER BY P.Name, CONVERT(date, T.DateEffective)";
            // Indexes 2 to 4 are Quantity, Tax and Amount.
            return await HelperClass.PeriodReport("Per Day by Product", new[] { "This report shows, for each product, the quantity sold and the amount of each day of the period." }, sql,
                new[] { "Product", "Date", "Quantity", "Tax", "Amount" }, new[] { 2, 3, 4 }, pStartDate, pEndDate, HelperClass.Param("@IncInActive", DbType.Boolean, pIncInActive));
        }
    }
}
