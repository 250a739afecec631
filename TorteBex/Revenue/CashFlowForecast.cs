/*
 * Builds the cash flow forecast. One grouped query sums, by arrival date, the balances still owed
 * on reservations, and the shared period report helper turns the rows into the report.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The cash flow forecast report.
    /// </summary>
    public class CashFlowForecast
    {
        /// <summary>
        /// The forecast cash flow of the period.
        /// </summary>
        public async Task<ReportModel> CashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Grouping on CONVERT(date, ...) puts arrivals at different times of one day into one
            // row. Missing balances count as zero, so Total is always the guest balance plus the
            // company balance.
            string sql = "SELECT CONVERT(date, R.DateArrival), COUNT(*), SUM(ISNULL(R.BalanceGuest, 0)), SUM(ISNULL(R.BalanceCompany, 0)), SUM(ISNULL(R.BalanceGuest, 0) + ISNULL(R.BalanceCompany, 0))" +
                " FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = 1 AND R.NoShow = 0 AND R.TempStorage = 0 AND R.DateArrival BETWEEN @StartDate AND @EndDate" +
                " GROUP BY CONVERT(date, R.DateArrival) ORDER BY CONVERT(date, R.DateArrival)";
            // Indexes 1 to 4 pick out every column after the arrival date.
            return await HelperClass.PeriodReport("Cash Flow Forecast", new[] { "This report forecasts the money still to come in: for each arrival date of the period, the reservations arriving and the balances that the guests and the companies still owe on them." }, sql,
                new[] { "Arrival Date", "Reservations", "Guest Balance", "Company Balance", "Total" }, new[] { 1, 2, 3, 4 }, pStartDate, pEndDate);
        }
    }
}
